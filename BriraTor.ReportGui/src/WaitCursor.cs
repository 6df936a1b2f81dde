using System;
using System.Windows.Input;

namespace BriraTor.CGCommon
{
    /// <summary>
    /// Shows the wait cursor from construction until Dispose, which puts back the cursor that was
    /// set before: using (new WaitCursor()) { ... }.
    /// </summary>
    public class WaitCursor : IDisposable
    {
        private Cursor previousCursor;

        public WaitCursor()
        {
            previousCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = previousCursor;
        }
    }
}
