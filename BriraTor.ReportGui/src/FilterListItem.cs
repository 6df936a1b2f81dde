/*
 * Models one row of a filter list for data binding: either a header row or a row for a filter,
 * under an operation. Its display properties are computed on every read from Operation, IsHeader,
 * IsChanged and Filter, so the view only changes when it reads them again. Rows sort by their
 * displayed name.
 */
using System;
using System.Windows;

using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui
{
	class FilterListItem : IComparable
	{
		
		public GuiTools.Operation Operation { get; set; }
		public bool IsHeader { get; set; }
		public bool IsChanged { get; set; }
		public string HeaderText { get; set; }
		public ReportLib.Filter Filter { get; set; }
		public string GuiName {
			get { return GetGuiName(); }
			set
			{
				_GuiName = value;
			}
		}
		public string Tooltip {
			get { return GetTooltip(); }
		}
		public string TypeIcon {
			get { return GetTypeIcon(); }
		}
		public string InfoIcon {
			get { return GetInfoIcon(); }
		}
		public Visibility TypeIconVisibility {
			get { return GetTypeIconVisibility(); }
		}
		public Visibility InfoIconVisibility {
			get { return GetInfoIconVisibility(); }
		}
		public string _GuiName = "";

		
		public FilterListItem(GuiTools.Operation op, ReportLib.Filter f, bool isHeader, string headerText)
		{
			Operation = op;
			Filter = f;
			IsHeader = isHeader;
			HeaderText = headerText;
			IsChanged = false;
		}
		
		
		
		
		/// <summary>
		/// Orders rows by GuiName using string comparison; any other argument, including null,
		/// fails the type test and throws ArgumentException.
		/// </summary>
		public int CompareTo(object obj)
		{
			if (obj is FilterListItem)
			{
				FilterListItem f = (FilterListItem) obj;
				return GuiName.CompareTo(f.GuiName);
			}
			throw new ArgumentException("Object is not a FilterListItem.");
		}

		
		/// <summary>
		/// Clears the changed mark, so the info icon collapses for rows that are not Schedule rows.
		/// </summary>
		public void Reset()
		{
			IsChanged = false;
		}
		
		/// <summary>
		/// Checks in order: a header with text shows that text, a Schedule header without text
		/// shows nothing, then the filter's name, then the default item text. For example, a
		/// non-header row with no filter shows the default text.
		/// </summary>
		private string GetGuiName()
		{
			if (IsHeader && HeaderText != "") return HeaderText;
			if (IsHeader && Operation == GuiTools.Operation.Schedule) return "";
			if (Filter != null)	return Filter.GuiName;

			return ReportLanguage.WSFILTER_DEFAULT_LIST_ITEM_TEXT;
		}
		
		private string GetTooltip()
		{
			if (Filter == null) return "";
			return GuiTools.FilterToTooltipString(Filter as ReportLib.NamedFilter);
		}
		
		/// <summary>
		/// A row without a filter gets a transparent pixel; otherwise the filter, read as a
		/// NamedFilter, gets one icon for the global type and another for every other type.
		/// </summary>
		private string GetTypeIcon()
		{
			if (Filter == null) return ("/Images/transparent_pixel.gif");
			if ((Filter as ReportLib.NamedFilter).FilterType == ReportLib.NamedFilterType.@global) return ("/Images/106.png");
			return ("/Images/372.png");
		}
		
		/// <summary>
		/// Schedule rows always get the schedule icon; other rows show the changed icon only when
		/// they have a filter and IsChanged is set.
		/// </summary>
		private string GetInfoIcon ()
		{
			if (Operation == GuiTools.Operation.Schedule) return ("/Images/231.png");
			if (Filter != null && IsChanged) return ("/Images/154.png");
			return "/Images/transparent_pixel.gif";
		}
		
		public Visibility GetTypeIconVisibility()
		{
			if (Filter != null) return Visibility.Visible;
			return Visibility.Collapsed;
		}
		
		/// <summary>
		/// For Schedule, only header rows show the info icon; for other operations, visibility
		/// follows IsChanged alone.
		/// </summary>
		public Visibility GetInfoIconVisibility()
		{
			if (Operation == GuiTools.Operation.Schedule)
			{
				if (IsHeader) return Visibility.Visible; else return Visibility.Collapsed;
			} else {
				if (IsChanged) return Visibility.Visible; else return Visibility.Collapsed;
			}
		}
	}
}
