// Stand-in for the Actipro WPF controls: DockSite, the root of a docking layout. It keeps the list of docked
// document windows and raises WindowContextMenu before a document tab's context menu opens.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ActiproSoftware.Windows.Controls.Docking
{
    public class DockSite : ContentControl
    {
        private readonly List<DocumentWindow> documents = new List<DocumentWindow>();

        public event EventHandler<DockingWindowContextMenuEventArgs> WindowContextMenu;

        public ReadOnlyCollection<DocumentWindow> Documents
        {
            get { return documents.AsReadOnly(); }
        }

        internal void AddDocument(DocumentWindow window)
        {
            documents.Add(window);
        }

        internal void RemoveDocument(DocumentWindow window)
        {
            documents.Remove(window);
        }

        internal void OnWindowContextMenu(ContextMenu contextMenu)
        {
            if (WindowContextMenu != null)
            {
                WindowContextMenu(this, new DockingWindowContextMenuEventArgs(contextMenu));
            }
        }

        /// <summary>
        /// The TabbedMdiContainer of this site's layout (not of a nested DockSite), or null.
        /// </summary>
        internal TabbedMdiContainer FindTabbedMdiContainer()
        {
            return FindTabbedMdiContainer(Content as DependencyObject);
        }

        private static TabbedMdiContainer FindTabbedMdiContainer(DependencyObject element)
        {
            if (element == null || element is DockSite)
            {
                return null;
            }
            if (element is TabbedMdiContainer)
            {
                return (TabbedMdiContainer)element;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                TabbedMdiContainer found = FindTabbedMdiContainer(child as DependencyObject);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class DockingWindowContextMenuEventArgs : EventArgs
    {
        public DockingWindowContextMenuEventArgs(ContextMenu contextMenu)
        {
            ContextMenu = contextMenu;
        }

        public ContextMenu ContextMenu { get; private set; }
    }
}
