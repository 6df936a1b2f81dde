using System;
using System.Collections.Generic;
using System.Linq;

using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// One row of the filter pane: a term of the report and the filter set on it. Numeric terms
    /// are filtered on an interval, all other terms on a list of values. Edit opens
    /// DialogFilterParam on the row; MakeFilterTerm gives a copy of the filter for a report, job
    /// or named filter.
    /// </summary>
    public class FilterParam : CanHandleACroppableName
    {
        public enum ParamType { orgAreaParam, subAreaParam, mainParam, subParam }

        private MainWindow mainWindow;
        private ParamType initialType;
        private string croppableGuiName;
        private string croppableShortValue;

        public FilterParam(Term term, ParamType type, bool isOrgAreaReport, MainWindow w)
        {
            Term = term;
            ViewType = initialType = type;
            IsOrgAreaReport = isOrgAreaReport;
            mainWindow = w;
            IsEnabled = true;
            ShowHistoricData = false;
            if (term.TermDatatype == TermDataType.IntegerTerm || term.TermDatatype == TermDataType.RealTerm)
                FilterIntervalTerm = new FilterIntervalTerm { Term = term };
            else
                FilterValuesTerm = new FilterValuesTerm { Term = term };
            Update();
        }

        public Term Term { get; private set; }
        public ParamType ViewType { get; private set; }
        public bool IsEnabled { get; set; }
        public bool ShowHistoricData { get; set; }
        public bool IsOrgAreaReport { get; private set; }
        public FilterValuesTerm FilterValuesTerm { get; set; }
        public FilterIntervalTerm FilterIntervalTerm { get; set; }

        public string GuiName { get { return Term.GuiName; } }
        public bool IsOrgAreaFilter { get { return Term.DbName == "org_gui_description"; } }
        public bool IsSubAreaFilter { get { return Term.DbName == "subarea_gui_description"; } }

        public bool HasValue
        {
            get
            {
                return (FilterValuesTerm != null && FilterValuesTerm.FilterValues.Count > 0) ||
                       (FilterIntervalTerm != null && (FilterIntervalTerm.LowerValue != "" || FilterIntervalTerm.UpperValue != ""));
            }
        }

        /// <summary>
        /// The chosen org areas, looked up by GUI name among the user's access areas.
        /// </summary>
        public List<OrgArea> OrgAreas
        {
            get
            {
                List<OrgArea> areas = new List<OrgArea>();
                if (FilterValuesTerm == null) return areas;
                foreach (string name in FilterValuesTerm.FilterValues)
                {
                    OrgArea area = DbPort.DbCache.ReportAccessAreas.Find(o => o.GuiName == name);
                    if (area != null) areas.Add(area);
                }
                return areas;
            }
        }

        public List<string> SubAreaNames
        {
            get { return FilterValuesTerm == null ? new List<string>() : new List<string>(FilterValuesTerm.FilterValues); }
        }

        public string ShortValue { get; private set; }
        public string TooltipValue { get; private set; }
        public string CroppableGuiName { get { return croppableGuiName; } }
        public string CroppableShortValue { get { return croppableShortValue; } }

        /// <summary>
        /// Opens the value dialog on this row; true when the user pressed OK.
        /// </summary>
        public bool Edit(TimePeriod timePeriod, List<OrgArea> orgAreas, List<string> subAreaNames)
        {
            DialogFilterParam dialog = new DialogFilterParam(this, timePeriod, orgAreas, subAreaNames, mainWindow);
            if (dialog.ShowDialog() != true) return false;
            Update();
            return true;
        }

        /// <summary>
        /// Recomputes the texts shown for the row from its filter.
        /// </summary>
        public void Update()
        {
            if (FilterValuesTerm != null && FilterValuesTerm.FilterValues.Count > 0)
            {
                ShortValue = string.Join(", ", FilterValuesTerm.FilterValues);
                TooltipValue = string.Join(Environment.NewLine, FilterValuesTerm.FilterValues);
            }
            else if (FilterIntervalTerm != null && (FilterIntervalTerm.LowerValue != "" || FilterIntervalTerm.UpperValue != ""))
            {
                ShortValue = FilterIntervalTerm.LowerValue + " - " + FilterIntervalTerm.UpperValue;
                if (!FilterIntervalTerm.Include)
                    ShortValue = ReportLanguage.WSFILTER_DIALOG_PARAM_EXCLUDE_TEXT + ": " + ShortValue;
                TooltipValue = ShortValue;
            }
            else
            {
                ShortValue = "";
                TooltipValue = ReportLanguage.FILTER_TERM_NO_VALUE_HINT;
            }
            croppableGuiName = GuiName;
            croppableShortValue = ShortValue;
        }

        public void Update(ParamType type)
        {
            ViewType = type;
            Update();
        }

        /// <summary>
        /// Loads a stored filter term (of a named filter or job) into the row.
        /// </summary>
        public void Update(FilterTerm fterm, ParamType type)
        {
            FilterTerm copy = fterm.Clone();
            copy.Term = Term;
            if (copy is FilterValuesTerm)
                FilterValuesTerm = copy as FilterValuesTerm;
            else
                FilterIntervalTerm = copy as FilterIntervalTerm;
            // Only a sub parameter moves to the given view; org and sub area rows keep their own fields.
            Update(ViewType == ParamType.subParam ? type : ViewType);
        }

        /// <summary>
        /// Clears the filter and puts the row back where it started (a promoted sub parameter
        /// returns to the sub parameter list).
        /// </summary>
        public void Reset()
        {
            if (FilterValuesTerm != null)
                FilterValuesTerm = new FilterValuesTerm { Term = Term };
            if (FilterIntervalTerm != null)
                FilterIntervalTerm = new FilterIntervalTerm { Term = Term };
            ShowHistoricData = false;
            Update(initialType);
        }

        /// <summary>
        /// A copy of the filter set on the row, on this row's term.
        /// </summary>
        public FilterTerm MakeFilterTerm()
        {
            FilterTerm t;
            if (FilterValuesTerm != null && (FilterValuesTerm.FilterValues.Count > 0 || FilterIntervalTerm == null))
                t = FilterValuesTerm.Clone();
            else
                t = FilterIntervalTerm.Clone();
            t.Term = Term;
            return t;
        }

        public override void UpdateCroppableString(CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            UpdateCroppableString(GuiName, ref croppableGuiName, IsStringLengthOk);
        }

        public void UpdateCroppableValueString(CheckIfStringLengthIsOkFunction IsStringLengthOk)
        {
            UpdateCroppableString(ShortValue, ref croppableShortValue, IsStringLengthOk);
        }

        public override string ToString()
        {
            return GuiName;
        }
    }
}
