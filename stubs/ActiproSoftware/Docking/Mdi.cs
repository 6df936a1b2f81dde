// Stand-in for the Actipro WPF controls: Workspace and TabbedMdiHost hold the TabbedMdiContainer, a tab
// control whose tabs are the docked DocumentWindows.
using System.Linq;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class Workspace : ContentControl
    {
    }

    public class TabbedMdiHost : ContentControl
    {
        private bool isCloseButtonOnTab;

        public bool IsCloseButtonOnTab
        {
            get { return isCloseButtonOnTab; }
            set
            {
                isCloseButtonOnTab = value;
                TabbedMdiContainer container = Content as TabbedMdiContainer;
                if (container != null)
                {
                    foreach (DocumentWindow window in container.Items.OfType<DocumentWindow>())
                    {
                        window.UpdateHeader();
                    }
                }
            }
        }
    }

    public class TabbedMdiContainer : TabControl
    {
    }
}
