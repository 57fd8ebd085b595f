/*
 * Shows a ClosableViewModel in a modal window owned by the main window. The window shows the view
 * model through the data templates of ModalWindow.xaml, closes when the view model raises
 * RequestClose, and then runs the caller's onClose action.
 */
using System;
using System.Windows;
using SetACL_Studio.ViewModels;

namespace SetACL_Studio.Services.ModalWindow
{
    /// <summary>
    /// Registered by ServiceInjector as the IModalWindowService.
    /// </summary>
    public class ModalWindowService : IModalWindowService
    {
        /// <summary>
        /// Blocks until the window has closed; onClose runs after closing, whether the view model
        /// asked for it or the user closed the window.
        /// </summary>
        public void Show(string title, ClosableViewModel viewModel, bool hideMinMaxButtons, bool canResize, Action<ClosableViewModel> onClose)
        {
            var window = new ModalWindow(hideMinMaxButtons);

            window.Title = title;
            window.DataContext = viewModel;
            window.Content = viewModel;

            if (canResize)
            {
                window.ResizeMode = ResizeMode.CanResize;
            }
            else
            {
                // NoResize also removes the min and max buttons; CanMinimize keeps minimize.
                window.ResizeMode = hideMinMaxButtons ? ResizeMode.NoResize : ResizeMode.CanMinimize;
            }

            // A window can only own another once it has been shown; at startup there may be none.
            Window mainWindow = Application.Current != null ? Application.Current.MainWindow : null;
            if (mainWindow != null && mainWindow != window && mainWindow.IsLoaded)
            {
                window.Owner = mainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            EventHandler requestClose = (sender, e) => window.Close();
            viewModel.RequestClose += requestClose;

            window.Closed += (sender, e) =>
            {
                viewModel.RequestClose -= requestClose;
                if (onClose != null)
                {
                    onClose(viewModel);
                }
            };

            window.ShowDialog();
        }

        public void Show(string title, ClosableViewModel viewModel, bool hideMinMaxButtons, bool canResize)
        {
            Show(title, viewModel, hideMinMaxButtons, canResize, null);
        }
    }
}
