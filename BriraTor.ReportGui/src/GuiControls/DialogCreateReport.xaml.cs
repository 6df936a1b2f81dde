/*
 * Names and saves a tailored report for a stat collection: a new report, a copy of an existing
 * one, or an existing report saved again. The constructors fill in the name and title; Init then
 * sets the Personal/Global scope by the user's publication right and lists the org areas the user
 * can publish to. OK builds the report if needed and saves it. When the report is global, OK adds
 * a publication for each ticked org area in one transaction, then closes with a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using BriraTor.ReportLib;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
	public partial class DialogCreateReport: Window
	{
		private Window parent;
		private List<PublishedOrgarea> publishedOrgAreas; // the orgareas that this report will be published for
		/// <summary>
		/// Only the constructor that takes a report sets this, so the publish list is never shown
		/// for a brand-new report.
		/// </summary>
		private bool allowPublish = false;

		// supply an existing report to copy:
		public StatCollection Collection { get; set; }
		/// <summary>
		/// Null until OK builds a report or one is passed in; after a true result it holds the
		/// saved report for the caller.
		/// </summary>
		public TailoredReport Report { get; set; }
		/// <summary>
		/// When set, OK saves a copy of this report instead of building a new one.
		/// </summary>
		public TailoredReport ReportToCopy { get; set; }
		
		public DialogCreateReport(Window w, StatCollection collection, Window owner)
		{
			InitializeComponent();
			
			parent = w;
			Collection = collection;
			Report = null;
			
			lbStatCollection.Content = GuiTools.ContentQuoteUnderscore(Collection.GuiName);

			// Finds a free name among non-global reports by appending 1, 2, and so on to the
			// default name. For example, if the default and the default plus "1" are taken, the
			// box gets the default plus "2". Global report names are not checked.
			int uid = 0;
			string tryName = ReportLanguage.NEW_REPORT_DEFAULT_NAME_TEXT;
			List<string> allNames = DbPort.DbCache.AllTailoredReports.Where(r => r.Global == false).Select(r => r.GuiName).ToList();
			while (true)
			{
				if (!allNames.Contains(tryName)) break;
				uid++;
				tryName = ReportLanguage.NEW_REPORT_DEFAULT_NAME_TEXT + uid.ToString();
			}
			tbReportName.Text = tryName;

			this.Title = ReportLanguage.WSCREATE_DIALOG_CREATE_TITLE_TEXT;			
			
			if (owner != null) this.Owner = owner;
			// A new report starts with the Personal scope.
			Init(false);
		}

		// supply an existing report to copy:
		public DialogCreateReport(Window w, TailoredReport report, bool ShouldBeCopied, Window owner)
		{
			InitializeComponent();
			
			parent = w;

			string newName = "";


			// For a copy, Report stays null so OK saves a new copy, named with a copy suffix;
			// otherwise Report is set and OK saves that same object again.
			if (ShouldBeCopied)
			{
				ReportToCopy = report;
				newName = report.GuiName + " " + ReportLanguage.COPY_NOUN_TEXT;

				this.Title = ReportLanguage.WSCREATE_DIALOG_COPY_TITLE_TEXT;
				allowPublish =  true;
			}
			else
			{
				Report = report;
				newName = report.GuiName;
				this.Title = ReportLanguage.WSCREATE_DIALOG_CREATE_TITLE_TEXT;
				allowPublish = true;
			}
			Collection = report.StatCollection;
			
			lbStatCollection.Content = GuiTools.ContentQuoteUnderscore(Collection.GuiName);
			
			tbReportName.Text = newName;
			
			if (owner != null) this.Owner = owner;
			// The scope radio button starts at the report's scope when the user may choose Global.
			Init(report.Global);
		}
		
		private void Init(bool global)
		{
			// The publication right is the own access right on "statReport"; without it Global is
			// disabled and Personal is checked.
			bool hasPublicationRight = DbPort.DbCache.AccessFunctions.HasAccessFunction(
				AccessRight.own,
				"statReport");

			// Checking a scope here fires its Checked handler after InitializeComponent, so
			// lbPublish exists.
			if (global && hasPublicationRight) rbGlobal.IsChecked = true; else rbPersonal.IsChecked = true;
			if (hasPublicationRight) rbGlobal.IsEnabled = true; else rbGlobal.IsEnabled = false;

			publishedOrgAreas = new List<PublishedOrgarea>();
			// Each directly accessible org area is listed unticked; the ticks set IsSelected
			// through the list.
			foreach (OrgArea o in DbPort.DbCache.ReportAccessAreas.AccessDirectOrgAreas())
			{
				publishedOrgAreas.Add(new PublishedOrgarea { OrgArea = o, IsSelected = false});
			}
			lbPublish.ItemsSource = publishedOrgAreas;
		}
		
		private void DoOkButton()
		{
			// create a tailored report based on the supplied info, then save it to the database:
			string name = tbReportName.Text.Trim();
			// The trim means a name of only spaces is rejected here, even though TextChanged
			// enabled OK for it.
			if (name == "")
			{
				SetStatus(ReportLanguage.INVALID_REPORT_NAME_TEXT);
				return;
			}
				
			if (Report == null)
			{
				// Report stays set after a failed save, so pressing OK again saves the same object
				// rather than building another.
				if (ReportToCopy != null)
				{
					Report = ReportToCopy.Copy();
				}
				else
				{
					Report = new TailoredReport();
					Report.StatCollection = Collection;
					// Needs at least one unit in the collection and at least one layout in the
					// cache; the first of each is the default.
					Report.TimeUnit = Collection.Units[0].TimeUnit;
					Report.Media = Collection.Media;
					Report.Layout = DbPort.DbCache.AllTailoredLayouts[0];
				}
			}
			Report.GuiName = name;

			// Set after the report is built, so a copied or edited report takes the scope from the
			// radio buttons, not its earlier scope.
			Report.Global = rbGlobal.IsChecked == true;
				
			try
			{
				Report.SaveToDb();
			} catch (StoredProcedureException e)
			{
				SetStatus(StoredProcedureReturnStatusText.MapToText(e));
				return;
			}
				
			// Publication runs only after a successful save and uses Report.Id from it; a failure
			// here leaves the report saved but unpublished, and the dialog stays open with the
			// error.
			try
			{
				// now publish it:
				if (Report.Global)
				{
					List<OrgArea> publishedAreas = new List<OrgArea>();
					// Every publication goes through one transaction, committed after the loop;
					// Published is true when at least one area was ticked.
					Transaction t = new Transaction();

					foreach (PublishedOrgarea o in publishedOrgAreas)
					{
						if (o.IsSelected)
						{
							publishedAreas.Add(o.OrgArea);
							
							DbPort.ReportPublicationAdd(t, Report.Id, o.OrgArea.DbName);
						}
					}
					t.Commit();
					Report.PublishedAreas = publishedAreas;
					Report.Published = publishedAreas.Count() > 0;
				}

				// we are done, yeah!
				DialogResult = true;
			} catch (StoredProcedureException e)
			{
				SetStatus(StoredProcedureReturnStatusText.MapToText(e));
			}
		}
		
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DoOkButton();
		}
		
		/// <summary>
		/// Any non-empty text enables OK and hides the status text; DoOkButton's trim check still
		/// rejects blank names.
		/// </summary>
		private void tbReportName_TextChanged(object sender, TextChangedEventArgs e)
		{
			if (tbReportName.Text.Length > 0)
			{
				ResetStatus();
				btnOk.IsEnabled = true;
			}
			else
			{
				btnOk.IsEnabled = false;
			}
		}
		
		private void SetStatus(string str)
		{
			tbStatus.Text = str;
			tbStatus.Visibility = Visibility.Visible;
		}
		
		private void ResetStatus()
		{
			tbStatus.Text = "";
			tbStatus.Visibility = Visibility.Collapsed;;
		}
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			parent.Opacity = GuiTools.DialogOpacityOff;
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			parent.Opacity = GuiTools.DialogOpacityOn;
		}


		public class PublishedOrgarea
		{
			public OrgArea OrgArea { get; set; }
			public bool IsSelected { get; set; }

			public PublishedOrgarea() { }
		}
		
		private void rbPersonal_Checked(object sender, RoutedEventArgs e)
		{
			// The guard skips the call while lbPublish is still null; otherwise the publish list
			// and its label are hidden.
			if (lbPublish== null)
				return;
			lbPublish.Visibility = Visibility.Collapsed;
			labelPublish.Visibility = Visibility.Collapsed;
		}

		private void rbGlobal_Checked(object sender, RoutedEventArgs e)
		{
			if (lbPublish == null)
				return;
			// Shows the publish list only when allowPublish is set; it is hidden again only
			// through the Personal handler.
			if (allowPublish)
			{
				lbPublish.Visibility = Visibility.Visible;
				labelPublish.Visibility = Visibility.Visible;
			}
		}
	}
}
