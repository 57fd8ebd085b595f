/*
 * Backs the dialog where the user types a license key. OK stays disabled while the key is blank;
 * ClickedOK is set before RequestClose is raised, so the caller can read the outcome (and then
 * store and check the key) after the dialog closes.
 */
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace SetACL_Studio.ViewModels
{
    public class EnterLicenseKeyViewModel : ClosableViewModel
    {
        private string _licenseKey;
        private bool _clickedOK;

        public EnterLicenseKeyViewModel(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
        }

        /// <summary>
        /// The key as typed.
        /// </summary>
        public string LicenseKey
        {
            get
            {
                return _licenseKey;
            }

            set
            {
                if (_licenseKey != value)
                {
                    _licenseKey = value;
                    OnPropertyChanged("LicenseKey");
                }
            }
        }

        public bool ClickedOK
        {
            get
            {
                return _clickedOK;
            }

            set
            {
                if (_clickedOK != value)
                {
                    _clickedOK = value;
                    OnPropertyChanged("ClickedOK");
                }
            }
        }

        /// <summary>
        /// OK: enabled only while a key has been typed.
        /// </summary>
        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(
                    param => DoClose(),
                    param => !String.IsNullOrWhiteSpace(LicenseKey)
                );
            }
        }

        /// <summary>
        /// Cancel.
        /// </summary>
        public ICommand CancelAndCloseCommand
        {
            get
            {
                return new RelayCommand(
                    param => DoCancelAndClose()
                );
            }
        }

        private void DoClose()
        {
            ClickedOK = true;
            OnRequestClose();
        }

        private void DoCancelAndClose()
        {
            ClickedOK = false;
            OnRequestClose();
        }
    }
}
