// Stand-in for the Actipro WPF controls: DocumentWindow, a tab of the DockSite's TabbedMdiContainer.
// Dock() adds the tab, Close() removes it and the window raises Unloaded once; a collapsed window shows no tab.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DocumentWindow : TabItem
    {
        private readonly DockSite dockSite;
        private readonly TabHeader header;
        private TabbedMdiContainer container;
        private bool canClose = true;

        public DocumentWindow(DockSite dockSite)
        {
            this.dockSite = dockSite;
            header = new TabHeader(Close);
            Header = header;
        }

        public string Title
        {
            get { return header.Title; }
            set { header.Title = value; }
        }

        public bool CanClose
        {
            get { return canClose; }
            set
            {
                canClose = value;
                UpdateHeader();
            }
        }

        public bool CanDrag { get; set; }

        public void Dock()
        {
            if (container != null)
            {
                return;
            }
            container = dockSite.FindTabbedMdiContainer();
            if (container == null)
            {
                throw new System.InvalidOperationException("The DockSite has no TabbedMdiContainer.");
            }
            container.Items.Add(this);
            dockSite.AddDocument(this);
            UpdateHeader();
        }

        public void Close()
        {
            if (container == null)
            {
                return;
            }
            // A loaded tab raises Unloaded itself when it leaves the tree; one that was never loaded
            // (closed in the same turn it was docked) would raise nothing, so it raises Unloaded here.
            bool wasLoaded = IsLoaded;
            container.Items.Remove(this);
            container = null;
            dockSite.RemoveDocument(this);
            if (!wasLoaded)
            {
                RaiseEvent(new RoutedEventArgs(UnloadedEvent, this));
            }
        }

        internal void UpdateHeader()
        {
            TabbedMdiHost host = container == null ? null : container.Parent as TabbedMdiHost;
            header.IsCloseButtonVisible = canClose && host != null && host.IsCloseButtonOnTab;
        }

        protected override void OnMouseRightButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseRightButtonUp(e);
            ContextMenu menu = new ContextMenu();
            MenuItem closeItem = new MenuItem();
            closeItem.Header = "Close";
            closeItem.CommandTarget = this;
            closeItem.IsEnabled = canClose;
            closeItem.Click += (s, a) => Close();
            menu.Items.Add(closeItem);
            dockSite.OnWindowContextMenu(menu);
            if (menu.Items.Count > 0)
            {
                menu.PlacementTarget = this;
                menu.IsOpen = true;
            }
            e.Handled = true;
        }
    }
}
