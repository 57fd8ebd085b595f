/*
 * Gives view models a RequestClose event, raised by OnRequestClose with the view model as sender
 * and empty EventArgs.
 */
using System;
using System.Linq;

namespace SetACL_Studio.ViewModels
{
    //
    // The functionality of a ClosableViewModel is mostly taken from ApplicationViewModel.
    //
    public class ClosableViewModel: ViewModelBase
    {
        public event EventHandler RequestClose;

        public void OnRequestClose()
        {
            // The handler is copied first so that a subscriber removed after the null check cannot
            // cause a call on null.
            EventHandler handler = this.RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public ClosableViewModel()
        { }
    }
}
