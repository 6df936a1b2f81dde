/*
 * Holds a filter's terms and turns them into, and back from, the two XML strings described above:
 * one for value terms and one for interval terms. Clone is expected to rely on CopyFields, which
 * gives the copy its own cloned terms. FillFromStrings replaces the whole term list and resolves
 * each name through DbPort.DbCache.AllTerms, so that cache must be filled first. assignSubString
 * is a separate static helper that slices a string by offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BriraTor.CGCommon;

namespace BriraTor.ReportLib
{
    /// <summary>
    /// Base of NamedFilter and ScheduledFilter: a list of filter terms and their string forms.
    /// Values: &lt;filter&gt;&lt;term name="t"&gt;&lt;value&gt;v&lt;/value&gt;...&lt;/term&gt;&lt;/filter&gt;,
    /// intervals: &lt;intervals&gt;&lt;term name="t" include="1" lower="a" upper="b" /&gt;&lt;/intervals&gt;;
    /// each is "" when the filter has no term of that kind.
    /// </summary>
    public abstract class Filter : CGObject
    {
        public List<FilterTerm> FilterTerms { get; set; }

        public Filter()
        {
            FilterTerms = new List<FilterTerm>();
        }

        public Filter(int id, string guiName) : base(id, guiName)
        {
            FilterTerms = new List<FilterTerm>();
        }

        public abstract Filter Clone();

        /// <summary>
        /// The copy gets clones of the template's terms, so later edits to either filter leave the
        /// other alone. The template must be a Filter; otherwise f is null and the loop throws.
        /// </summary>
        protected override void CopyFields(CGObject template)
        {
            base.CopyFields(template);
            Filter f = template as Filter;
            FilterTerms = new List<FilterTerm>();
            foreach (FilterTerm ft in f.FilterTerms)
                FilterTerms.Add(ft.Clone());
        }

        /// <summary>
        /// Terms are compared pairwise by position, so the same terms in a different order count as
        /// different content.
        /// </summary>
        public override bool SameContent(object obj)
        {
            Filter f = obj as Filter;
            if (!base.SameContent(f))
                return false;
            if (FilterTerms.Count != f.FilterTerms.Count)
                return false;
            for (int i = 0; i < FilterTerms.Count; i++)
            {
                if (!FilterTerm.SameContent(FilterTerms[i], f.FilterTerms[i]))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Orders the terms by their GUI name (stable for equal names).
        /// </summary>
        public void Sort()
        {
            // OrderBy keeps equal names in their old order. A new list is assigned, so a caller
            // still holding the old list keeps the old order.
            FilterTerms = FilterTerms.OrderBy(ft => ft.Term.GuiName, StringComparer.CurrentCulture).ToList();
        }

        public string ToValueString()
        {
            return valueString(FilterTerms.OfType<FilterValuesTerm>());
        }

        /// <summary>
        /// The value string of the org_gui_description term alone.
        /// </summary>
        public string ToValueStringOrgArea()
        {
            // Example: with terms org_gui_description and errand_desc, the result is a filter
            // element holding only the org_gui_description term and its values.
            return valueString(FilterTerms.OfType<FilterValuesTerm>().Where(ft => ft.Term.DbName == "org_gui_description"));
        }

        public string ToIntervalString()
        {
            List<FilterIntervalTerm> terms = FilterTerms.OfType<FilterIntervalTerm>().ToList();
            if (terms.Count == 0)
                return "";
            XElement root = new XElement("intervals");
            foreach (FilterIntervalTerm ft in terms)
            {
                root.Add(new XElement("term",
                    new XAttribute("name", ft.Term.DbName),
                    new XAttribute("include", ft.Include ? "1" : "0"),
                    new XAttribute("lower", ft.LowerValue),
                    new XAttribute("upper", ft.UpperValue)));
            }
            // DisableFormatting gives a single line with no indentation. XAttribute escapes
            // characters such as < and & in the bounds.
            return root.ToString(SaveOptions.DisableFormatting);
        }

        private static string valueString(IEnumerable<FilterValuesTerm> terms)
        {
            List<FilterValuesTerm> list = terms.ToList();
            if (list.Count == 0)
                return "";
            XElement root = new XElement("filter");
            foreach (FilterValuesTerm ft in list)
            {
                XElement term = new XElement("term", new XAttribute("name", ft.Term.DbName));
                foreach (string v in ft.FilterValues)
                    term.Add(new XElement("value", v));
                root.Add(term);
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        /// <summary>
        /// Rebuilds the terms from the two strings (the reverse of ToValueString/ToIntervalString).
        /// Term names are looked up in DbCache.AllTerms; an unknown name is logged and skipped.
        /// </summary>
        public void FillFromStrings(string values, string intervals)
        {
            // Old terms are dropped even when both strings are empty, which leaves an empty
            // filter. Value terms always come before interval terms, whatever their earlier order.
            FilterTerms = new List<FilterTerm>();
            if (!string.IsNullOrEmpty(values))
            {
                foreach (XElement e in XElement.Parse(values).Elements("term"))
                {
                    // A missing name attribute casts to null, and findTerm then looks that null
                    // name up like any other.
                    Term term = findTerm((string)e.Attribute("name"));
                    if (term == null)
                        continue;
                    FilterValuesTerm ft = new FilterValuesTerm();
                    ft.Term = term;
                    foreach (XElement v in e.Elements("value"))
                        ft.FilterValues.Add(v.Value);
                    FilterTerms.Add(ft);
                }
            }
            if (!string.IsNullOrEmpty(intervals))
            {
                foreach (XElement e in XElement.Parse(intervals).Elements("term"))
                {
                    Term term = findTerm((string)e.Attribute("name"));
                    if (term == null)
                        continue;
                    FilterIntervalTerm ft = new FilterIntervalTerm();
                    ft.Term = term;
                    // Only "1" means include; a missing or different value means exclude. Missing
                    // bounds become "", which the report code treats as an open bound.
                    ft.Include = (string)e.Attribute("include") == "1";
                    ft.LowerValue = (string)e.Attribute("lower") ?? "";
                    ft.UpperValue = (string)e.Attribute("upper") ?? "";
                    FilterTerms.Add(ft);
                }
            }
        }

        private Term findTerm(string name)
        {
            // Find returns the first term with this DbName, or null when there is none. Each
            // unknown term is logged once per parse.
            Term term = DbPort.DbCache.AllTerms.Find(t => t.DbName == name);
            if (term == null)
                LogHandler.LogError(this, "FillFromStrings", "Unknown filter term " + name + " in filter " + GuiName);
            return term;
        }

        /// <summary>
        /// Puts source.Substring(startFrom, at most length) into target and returns the offset after
        /// it; once the source is used up, target is left unchanged.
        /// </summary>
        public static int assignSubString(ref string target, string source, int startFrom, int length)
        {
            // Example: source "abcdef", startFrom 4, length 5 gives n = min(5, 2) = 2, target
            // "ef", and a return of 6. A next call from 6 returns 6 and leaves target as it is.
            if (startFrom >= source.Length)
                return startFrom;
            int n = Math.Min(length, source.Length - startFrom);
            target = source.Substring(startFrom, n);
            return startFrom + n;
        }
    }
}
