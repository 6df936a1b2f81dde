using System.Windows;
using System.Windows.Forms;  // krever Forms-referansen til prosjektet
using System.Windows.Interop;

namespace BriraTor.ReportGui
{
    // Kombinerer WPF med Windows.Forms for å få tilgang til et Window objekts Screen
    internal static class ExtensionsForWPF
    {
        public static Screen GetScreen(this Window window)
        {
            // The window needs a handle, so it has to have been shown or its interop handle
            // created.
            return Screen.FromHandle(new WindowInteropHelper(window).Handle);
        }
    }
}
