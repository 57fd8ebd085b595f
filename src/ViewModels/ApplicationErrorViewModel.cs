/*
 * View model of the dialog shown for an unhandled exception: two headings and the error details,
 * a command that closes the dialog and one that prepares an e-mail with the details to support.
 */
using System.Windows.Input;
using SetACL_Studio.Resources;
using SetACL_Studio.Services.SendEMail;

namespace SetACL_Studio.ViewModels
{
    /// <summary>
    /// Shown through the modal window service by App.UnhandledExceptionHandler.
    /// </summary>
    public class ApplicationErrorViewModel : ClosableViewModel
    {
        private string _heading;
        private string _heading2;
        private string _errorMessage;

        public string Heading
        {
            get { return _heading; }
            set
            {
                if (_heading == value) return;
                _heading = value;
                OnPropertyChanged("Heading");
            }
        }

        public string Heading2
        {
            get { return _heading2; }
            set
            {
                if (_heading2 == value) return;
                _heading2 = value;
                OnPropertyChanged("Heading2");
            }
        }

        /// <summary>
        /// The exception details; also the body of the e-mail to support.
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (_errorMessage == value) return;
                _errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        public ICommand CloseCommand
        {
            get
            {
                return new RelayCommand(param => this.OnRequestClose());
            }
        }

        /// <summary>
        /// Without an e-mail service nothing happens.
        /// </summary>
        public ICommand SendToSupportCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    var service = GetService<ISendEMailService>();
                    if (service == null) return;

                    service.CreateEMail(Constants.SupportEMailSubject,
                        ErrorMessage,
                        new string[] { Constants.SupportEMailAddress }, null, null, null);
                });
            }
        }
    }
}
