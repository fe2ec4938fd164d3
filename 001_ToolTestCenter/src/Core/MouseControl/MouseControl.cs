/*
 * Sets and clears the application-wide WPF wait cursor through Mouse.OverrideCursor, handing each
 * change to ThreadingOperations.ExecuteOrBeginInvokeInAppThread; null restores the elements' own
 * cursors.
 */
using System.Windows.Input;
using CALREFEN.UI.WPF;

namespace Tool.TestCenter.Core.MouseControl
{
    static class MouseControl
    {
        internal static void SetCursorWait()
        {
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() =>
            {
                Mouse.OverrideCursor = Cursors.Wait;

            });
        }

        internal static void ResetCursor()
        {
            ThreadingOperations.ExecuteOrBeginInvokeInAppThread(() => Mouse.OverrideCursor = null);
        }
    }
}
