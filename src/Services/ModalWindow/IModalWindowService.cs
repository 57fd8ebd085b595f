using System;
using SetACL_Studio.ViewModels;

namespace SetACL_Studio.Services.ModalWindow
{
    /// <summary>
    /// Opens a view model in a modal window; it closes through ClosableViewModel.
    /// </summary>
    public interface IModalWindowService
    {
        /// <summary>
        /// Shows the modal window.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="hideMinMaxButtons">Whether to hide the min and max buttons.</param>
        /// <param name="canResize">Whether the window is resizable or fixed in size.</param>
        /// <param name="onClose">Allow to run an action when the window is closing.</param>
        void Show(string title, ClosableViewModel viewModel, bool hideMinMaxButtons, bool canResize, Action<ClosableViewModel> onClose);


        /// <summary>
        /// Shows the modal window without an OnClosing action.
        /// </summary>
        /// <param name="title">The title.</param>
        /// <param name="viewModel">The view model.</param>
        /// <param name="hideMinMaxButtons">Whether to hide the min and max buttons.</param>
        /// <param name="canResize">Whether the window is resizable or fixed in size.</param>
        void Show(string title, ClosableViewModel viewModel, bool hideMinMaxButtons, bool canResize);
    }
}
