using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
	/// <summary>
	/// Names and saves a filter (NamedFilter.SaveToDb): the current filter pane settings saved into
	/// the selected filter or as a new one, or a filter converted from a legacy .ftr file.
	/// </summary>
	public partial class DialogSaveFilter: Window
	{
		private Window parent;
		private List<FilterParam> filterParams;

		/// <summary>
		/// The filter that is saved; after DialogResult true it holds the saved name.
		/// </summary>
		public NamedFilter Filter { get; private set; }

		/// <summary>
		/// Saves the pane's settings into the selected filter; a null filter is saved as new.
		/// </summary>
		public DialogSaveFilter(List<FilterParam> paramList, NamedFilter filter, Window owner)
		{
			InitializeComponent();
			filterParams = paramList;
			// The clone is taken of the cached filter (the list holds clones of it), so that saving
			// it changes the cached filter and the rebuilt list shows the saved filter.
			Filter = (filter == null) ? new NamedFilter() : DbPort.DbCache.AllFilters.GetByDBName(filter.DbName).Clone() as NamedFilter;
			// Terms that the report has no row for are kept; the rows replace all others.
			Filter.FilterTerms = Filter.FilterTerms.Where(ft => !paramList.Any(p => p.Term.DbName == ft.Term.DbName)).ToList();
			foreach (FilterParam fp in paramList)
			{
				if (fp.HasValue) Filter.FilterTerms.Add(fp.MakeFilterTerm());
			}
			Init(owner, ReportLanguage.WSFILTER_DIALOG_SAVE_TITLE_TEXT);
		}

		/// <summary>
		/// Saves the pane's settings as a new filter.
		/// </summary>
		public DialogSaveFilter(List<FilterParam> paramList, Window owner)
			: this(paramList, null, owner)
		{
		}

		/// <summary>
		/// Saves a filter converted from a legacy filter file.
		/// </summary>
		public DialogSaveFilter(NamedFilter filter, bool numericTermIgnored, Window owner)
		{
			InitializeComponent();
			filterParams = new List<FilterParam>();
			Filter = filter;
			Init(owner, ReportLanguage.CONVERT_STAT_FILTER_DIALOG_TITLE_TEXT);
			if (numericTermIgnored) SetStatus(ReportLanguage.CONVERT_STAT_FILTER_NUMERIC_TERMS_IGNORED_TEXT);
		}

		private void Init(Window owner, string title)
		{
			parent = owner;
			if (owner != null) this.Owner = owner;
			this.Title = title;
			labelFilterName.Content = ReportLanguage.FILTER_NAME_TEXT;
			labelInfoText.Content = ReportLanguage.DESCRIPTION_TEXT;
			rbPersonal.Content = ReportLanguage.FILTER_PERSONAL_TEXT;
			rbGlobal.Content = ReportLanguage.FILTER_GLOBAL_TEXT;

			// Global filters need the same right as changing them in the filter pane.
			rbGlobal.IsEnabled = DbPort.DbCache.AccessFunctions.HasAccessFunction(AccessRight.modify, "statReport");
			if (Filter.FilterType == NamedFilterType.@global) rbGlobal.IsChecked = true; else rbPersonal.IsChecked = true;

			tbFilterName.Text = Filter.GuiName;
			tbInfoText.Text = Filter.InfoText;
			btnOk.IsEnabled = !String.IsNullOrWhiteSpace(tbFilterName.Text);
		}

		/// <summary>
		/// Rows that have a value but are hidden for the chosen time unit are saved too. The user
		/// is asked first; false stops the save.
		/// </summary>
		public bool CheckForHiddenParams()
		{
			List<string> hidden = filterParams.Where(p => !p.IsEnabled && p.HasValue).Select(p => p.GuiName).ToList();
			if (hidden.Count == 0) return true;
			return GuiTools.ShowYesNoDialog(string.Format(ReportLanguage.CONFIRM_SAVE_HIDDEN_FILTER_DIALOG_FMT, string.Join(", ", hidden)));
		}

		private void DoOkButton()
		{
			Filter.GuiName = tbFilterName.Text.Trim();
			Filter.InfoText = tbInfoText.Text;
			Filter.FilterType = (rbGlobal.IsChecked == true) ? NamedFilterType.@global : NamedFilterType.personal;
			try
			{
				Filter.SaveToDb();
			}
			catch (StoredProcedureException e)
			{
				SetStatus(StoredProcedureReturnStatusText.MapToText(e));
				return;
			}
			DialogResult = true;
		}

		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DoOkButton();
		}

		private void tbFilterName_TextChanged(object sender, TextChangedEventArgs e)
		{
			// TextChanged can fire during InitializeComponent before btnOk is created.
			if (btnOk == null) return;
			btnOk.IsEnabled = !String.IsNullOrWhiteSpace(tbFilterName.Text);
			ResetStatus();
		}

		private void SetStatus(string str)
		{
			tbStatus.Text = str;
			tbStatus.Visibility = Visibility.Visible;
		}

		private void ResetStatus()
		{
			tbStatus.Text = "";
			tbStatus.Visibility = Visibility.Collapsed;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			if (parent != null) parent.Opacity = GuiTools.DialogOpacityOff;
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			if (parent != null) parent.Opacity = GuiTools.DialogOpacityOn;
		}
	}
}
