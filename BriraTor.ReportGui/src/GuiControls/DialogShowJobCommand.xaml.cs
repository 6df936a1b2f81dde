/*
 * Shows the command-line syntax for running one job, plus a filled-in example, with the labels and
 * title taken from the ReportLanguage resources. Two windows are passed in: w is dimmed while this
 * dialog is loaded and restored when it unloads, and owner, if not null, becomes the WPF Owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using BriraTor.ReportGui.Properties;


namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for DialogShowJobCommand.xaml
    /// </summary>
    public partial class DialogShowJobCommand : Window
    {
        /// <summary>
        /// Must not be null, since Window_Loaded and Window_Unloaded both set its Opacity.
        /// </summary>
        private Window parent;

        //jobId, guiName
        public DialogShowJobCommand(Window w, int jobId, String guiName, Window owner)
        {
            InitializeComponent();
            parent = w;

            lblCommand.Content = ReportLanguage.WSSCHEDULE_DIALOG_COMMAND_CMD_TEXT + guiName;
            tbCommand.Text = "TelriTia -Job " + jobId + " -L <user> -P <pwd> -Lang <swedish/english/finnish> -Folder <path> [-C <connection>] [-Internal]";
            lblExample.Content = ReportLanguage.WSSCHEDULE_DIALOG_COMMAND_EX_TEXT;
            tbExample.Text = "TelriTia -Job " + jobId + " -L john -P 123xyz -Lang english -Folder C:\\temp -Internal";
            this.Title = ReportLanguage.WSSCHEDULE_DIALOG_COMMAND_TITLE_TEXT;

            if( owner != null )
                Owner = owner;
        }

        private void DoOkButton()
        {
            // Setting DialogResult closes the window when it was opened with ShowDialog; on a
            // window opened with Show, WPF throws instead.
            this.DialogResult = true;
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
