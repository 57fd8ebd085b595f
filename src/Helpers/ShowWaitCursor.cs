/*
 * Shows the wait cursor over the application from construction until disposal; use it in a using
 * block around long work. Nested instances restore the cursor that was shown before them.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace SetACL_Studio.Helpers
{
    public class ShowWaitCursor : IDisposable
    {
        Cursor _previousCursor;

        public ShowWaitCursor()
        {
            Invoke(() =>
            {
                _previousCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
            });
        }

        public void Dispose()
        {
            Invoke(() => Mouse.OverrideCursor = _previousCursor);
        }

        private static void Invoke(Action action)
        {
            if (Application.Current == null)
                return;

            if (Application.Current.Dispatcher.CheckAccess())
                action();
            else
                Application.Current.Dispatcher.Invoke(action);
        }
    }
}
