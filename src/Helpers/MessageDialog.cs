/*
 * Asks the user a question with OK and Cancel, on the UI thread whatever thread asks.
 */
using System.Windows;
using System.Windows.Threading;

namespace SetACL_Studio.Helpers
{
    public static class MessageDialog
    {
        public enum DialogResults { OK, Cancel }

        public static DialogResults Show(Dispatcher dispatcher, string text, string title)
        {
            // Off the UI thread, calls itself again through the dispatcher and blocks until the
            // user answers.
            if (!dispatcher.CheckAccess())
                return (DialogResults)dispatcher.Invoke(new System.Func<DialogResults>(() => Show(dispatcher, text, title)));

            // With a main window, the box is owned by it and so is modal to it; otherwise the box
            // is shown without an owner.
            Window owner = Application.Current != null ? Application.Current.MainWindow : null;
            MessageBoxResult result = owner != null
                ? MessageBox.Show(owner, text, title, MessageBoxButton.OKCancel, MessageBoxImage.Question)
                : MessageBox.Show(text, title, MessageBoxButton.OKCancel, MessageBoxImage.Question);

            // Any result other than OK counts as Cancel.
            return result == MessageBoxResult.OK ? DialogResults.OK : DialogResults.Cancel;
        }
    }
}
