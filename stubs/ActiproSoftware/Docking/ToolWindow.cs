// Stand-in for the Actipro WPF controls: ToolWindowContainer holds tool windows; a ToolWindow shows its
// title and content (as a group box), AutoHide() hides it (and its container when nothing in it is left
// shown), Dock() shows it again.
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class ToolWindowContainer : ItemsControl
    {
        public ToolWindowContainer()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));
        }

        internal void UpdateVisibility()
        {
            bool anyShown = Items.OfType<UIElement>().Any(w => w.Visibility == Visibility.Visible);
            Visibility = anyShown ? Visibility.Visible : Visibility.Collapsed;
        }
    }

    public class ToolWindow : GroupBox
    {
        public string Title
        {
            get { return (string)Header; }
            set { Header = value; }
        }

        public void AutoHide()
        {
            Show(false);
        }

        public void Dock()
        {
            Show(true);
        }

        private void Show(bool shown)
        {
            Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
            ToolWindowContainer container = Parent as ToolWindowContainer;
            if (container != null)
            {
                container.UpdateVisibility();
            }
        }
    }
}
