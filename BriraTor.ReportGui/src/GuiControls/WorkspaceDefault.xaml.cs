/*
 * Builds this WPF control's XAML-defined content and keeps a typed reference to the application's
 * main window.
 */
using System.Windows;
using System.Windows.Controls;

namespace BriraTor.ReportGui.GuiControls
{
    /// <summary>
    /// Interaction logic for WorkspaceDefault.xaml
    /// </summary>
    public partial class WorkspaceDefault : UserControl
    {
        /// <summary>
        /// Set when the control is constructed; the cast throws if the current main window is not a
        /// MainWindow.
        /// </summary>
        private MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
        public WorkspaceDefault()
        {
            InitializeComponent();
        }
    }
}
