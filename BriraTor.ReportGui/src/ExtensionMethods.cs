using System;
using System.Windows;
using System.Windows.Threading;

namespace BriraTor.ReportGui
{
    public static class ExtensionMethods
    {
        // https://stackoverflow.com/questions/8423801/wpf-4-forcing-entire-ui-to-render
        //to start repainting after thread-blocking method is called, do thread.Dispatcher.Invoke
        //with this as parameter:
        public static void Refresh(this UIElement uiElement)
        {
            // A synchronous Invoke at Render priority returns only after pending render work of
            // higher priority has run, which forces a repaint.
            uiElement.Dispatcher.Invoke(DispatcherPriority.Render, EmptyDelegate);
        }

        private static Action EmptyDelegate = delegate () { };
    }
}
