/*
 * Represents a filter condition on one Term: either a list of accepted values or an interval
 * between two string bounds. Clone makes a fresh instance of the same kind and fills it through
 * CopyFields. Each CopyFields override calls the base to copy Term before copying its own fields.
 * SameContent compares Term first and then the subclass fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BriraTor.ReportLib
{
    public abstract class FilterTerm
    {
        public Term Term { get; set; }

        public FilterTerm()
        {
            Term = null;
        }

        public abstract FilterTerm Clone();

        protected virtual void CopyFields(FilterTerm template)
        {
            this.Term = template.Term;
        }

        /// <summary>
        /// Null-safe: two nulls match, and a null against a non-null never does. Otherwise, the
        /// first argument's override decides.
        /// </summary>
        static public bool SameContent(FilterTerm o1, FilterTerm o2)
        {
            if (o1 != null)
            {
                return o1.SameContent(o2);
            }
            else
            {
                return o2 == null;
            }
        }

        /// <summary>
        /// An object that is not a FilterTerm, null included, never matches.
        /// </summary>
        public virtual bool SameContent(object obj)
        {
            FilterTerm t = obj as FilterTerm;

            return t != null && this.Term == t.Term;
        }
    }

    public class FilterValuesTerm : FilterTerm
    {
        public List<string> FilterValues { get; set; }

        public FilterValuesTerm() : base()
        {
            FilterValues = new List<string>();
        }

        public override FilterTerm Clone()
        {
            FilterValuesTerm t = new FilterValuesTerm();
            t.CopyFields(this);
            return t;
        }

        /// <summary>
        /// Appends to the list already present, which Clone has just created empty. The clone
        /// therefore gets its own list holding the same strings.
        /// </summary>
        protected override void CopyFields(FilterTerm template)
        {
            base.CopyFields(template);

            FilterValuesTerm fvt = template as FilterValuesTerm;

            foreach (string filterValue in fvt.FilterValues)
            {
                FilterValues.Add(filterValue);
            }
        }

        public override bool SameContent(object obj)
        {
            FilterValuesTerm t = obj as FilterValuesTerm;

            // For an object of another kind, t is null, and the base check rejects it before
            // FilterValues is read. Values must match in order, so [a,b] and [b,a] differ.
            if (!base.SameContent(t))
            {
                return false;
            }

            if (!FilterValues.SequenceEqual(t.FilterValues))
            {
                return false;
            }

            return true;
        }
    }

    public class FilterIntervalTerm : FilterTerm
    {
        public bool Include { get; set; }

        public string LowerValue { get; set; }

        public string UpperValue { get; set; }

        /// <summary>
        /// Include starts true and both bounds start empty.
        /// </summary>
        public FilterIntervalTerm() : base()
        {
            Include = true;
            LowerValue = "";
            UpperValue = "";
        }

        public override FilterTerm Clone()
        {
            FilterIntervalTerm t = new FilterIntervalTerm();
            t.CopyFields(this);
            return t;
        }

        protected override void CopyFields(FilterTerm template)
        {
            base.CopyFields(template);

            FilterIntervalTerm fit = template as FilterIntervalTerm;
            this.Include = fit.Include;
            this.LowerValue = fit.LowerValue;
            this.UpperValue = fit.UpperValue;
        }

        public override bool SameContent(object obj)
        {
            FilterIntervalTerm t = obj as FilterIntervalTerm;

            if (!base.SameContent(t))
            {
                return false;
            }

            // Bounds are compared as text with ordinal string equality, so 1 and 01 differ.
            if (Include != t.Include || LowerValue != t.LowerValue || UpperValue != t.UpperValue)
            {
                return false;
            }

            return true;
        }

    }
}
