using System.Windows;
using System.Windows.Controls;

namespace BriraTor.ReportGui
{
	/// <summary>
	/// Combo box whose Refresh re-reads its items while keeping the selected index; selection
	/// changes raised during the refresh are marked handled.
	/// </summary>
	class CustomComboBox : ComboBox
	{
		private bool _RefreshMode;

		public CustomComboBox()
		{
			this.SelectionChanged += new SelectionChangedEventHandler(Combobox_SelectionChanged);
		}

		private void Combobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// While refreshing, SelectionChanged is marked handled so routed handlers above this
			// control ignore the transient -1 and restore steps.
			if (_RefreshMode == true)
			{
				e.Handled = true;
			}
		}

		public void Refresh()
		{
			// save currently selected index (since we want to restore it after the refresh):
			int currentIndex = SelectedIndex;
			_RefreshMode = true; // (need this for event-handler Combobox_SelectionChanged)
			Items.Refresh();

			// force "uncaching" by selecting a bogus index
			// (by doing this here, we should avoid selection changes for the view at all):
			SelectedIndex = -1;
			// restore selection:
			SelectedIndex = currentIndex;

			// Must be reset even though the refresh succeeded, otherwise every later user
			// selection would be swallowed too.
			_RefreshMode = false; // (need this for event-handler Combobox_SelectionChanged)
		}
	}
}
