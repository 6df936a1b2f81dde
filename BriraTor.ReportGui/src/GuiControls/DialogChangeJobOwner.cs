/*
 * Lets the user pick a new owner for a report job from the owners the database allows for that job
 * and its filter's org area. The list loads when the dialog is built. Selecting an entry stores it
 * in NewOwner and enables OK, which closes the dialog with a true result so the caller can read
 * NewOwner. The parent window is dimmed while the dialog is shown.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using BriraTor.ReportLib;
using BriraTor.Crypto;
using BriraTor.ReportProtocol;
using BriraTor.ReportGui;
using BriraTor.ReportGui.Properties;

namespace BriraTor.ReportGui.GuiControls
{
	public partial class DialogChangeJobOwner: Window
	{

		/// <summary>
		/// Stays null until the user selects an entry.
		/// </summary>
		public ReportJobValidOwner NewOwner;

		private Window parent;
		private int jobId;
		/// <summary>
		/// Empty when the job has no filter, and passed that way to the owner lookup.
		/// </summary>
		private string orgGuiDescValueString;

		public DialogChangeJobOwner(Window w, ReportJob j, Window owner)
		{
			InitializeComponent();
			
			parent = w;
			jobId = j.Id;
			if (j.Filter != null) this.orgGuiDescValueString = j.Filter.ToValueStringOrgArea();
			else orgGuiDescValueString = "";
			if (owner != null) this.Owner = owner;
			Init();
		}
		
		private void Init()
		{
			List<ReportJobValidOwner> validOwners = null;
			try
			{
				validOwners = DbPort.ReportJobGetValidOwners(jobId, orgGuiDescValueString);
				lbNewOwner.ItemsSource = validOwners;
			} catch (StoredProcedureException e)
			{
				// On a stored procedure failure the mapped error text is shown and the list stays
				// empty, so OK can't be enabled.
				MessageBoxImage    image   = MessageBoxImage.Error;
				
				string messageBoxText = string.Format(ReportLanguage.ERROR_FETCHING_VALID_OWNERS_FMT, StoredProcedureReturnStatusText.MapToText(e));
				
				MessageBox.Show(this, messageBoxText, "", MessageBoxButton.OK, image);
			}
			
		}
		
		private void DoOkButton()
		{
			DialogResult = true;
		}
		
		
		private void lbNewOwner_SelectionChanged(object sender, RoutedEventArgs e)
		{
			// Clearing the selection leaves NewOwner and the OK button as they were.
			if (lbNewOwner.SelectedItem != null)
			{
				NewOwner = lbNewOwner.SelectedItem as ReportJobValidOwner;
				btnOk.IsEnabled = true;
			}
		}
		
		private void btnOk_Click(object sender, RoutedEventArgs e)
		{
			DoOkButton();
		}
		
		
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			parent.Opacity = GuiTools.DialogOpacityOff;
			
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e)
		{
			parent.Opacity = GuiTools.DialogOpacityOn;
		}
	}
}
