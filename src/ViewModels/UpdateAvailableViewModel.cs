/*
 * Backs an update notice dialog that shows the installed and offered versions and records the
 * user's choice. The versions are formatted once, in the constructor, and Message combines them on
 * each read. Each of the two commands sets ClickedOK and then raises RequestClose, so the owner
 * can close the view and read the outcome afterwards.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ViewModels
{
    class UpdateAvailableViewModel : ClosableViewModel
    {
        private bool _clickedOK;
        private string _currentVersion;
        private string _newVersion;

        // Make sure this is initialized in the constructor of any derived class
        private readonly Dispatcher _dispatcher;

        public UpdateAvailableViewModel(Dispatcher dispatcher, System.Version currentVersion, System.Version newVersion)
        {
            // Verify parameters
            if (dispatcher == null) throw new ArgumentException("Argument must not be null", "dispatcher");
            if (currentVersion == null) throw new ArgumentNullException("currentVersion");
            if (newVersion == null) throw new ArgumentNullException("newVersion");

            // Set member variables
            this._dispatcher     = dispatcher;
            this._currentVersion = currentVersion.Major + "." + currentVersion.Minor + "." + currentVersion.Build;
            this._newVersion     = newVersion.Major + "." + newVersion.Minor + "." + newVersion.Build;
        }

        public string Message
        {
            get 
            { 
                // The new version fills the first placeholder of the format string and the current
                // version fills the second.
                return String.Format(Strings.Dialog_InstallUpdate_Message2_2var, this._newVersion, this._currentVersion); 
            }
        }
     
        public bool ClickedOK 
        {
            get
            {
                return this._clickedOK;
            }

            set
            {
                if (this._clickedOK != value)
                {
                    this._clickedOK = value;
                    this.OnPropertyChanged("ClickedOK");
                }
            }
        }

        public ICommand CloseCommand
        {
            get 
            {
                // A new RelayCommand is built on each read; it has no can-execute test, so the
                // command is always enabled.
                return new RelayCommand(
                    param => this.DoClose()
                );
            }
        }

        public ICommand CancelAndCloseCommand
        {
            get 
            {
                return new RelayCommand(
                    param => this.DoCancelAndClose()
                );
            }
        }

        private void DoClose()
        {
            // ClickedOK is set before closing so that handlers of RequestClose already see the
            // final choice.
            this.ClickedOK = true;
            this.OnRequestClose();
        }

        private void DoCancelAndClose()
        {
            // Cancelling records false explicitly, so a value left from an earlier OK is cleared.
            this.ClickedOK = false;
            this.OnRequestClose();
        }
    }
}
