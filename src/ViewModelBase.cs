/*
 * Supplies shared plumbing for view models: services come from the single ServiceContainer
 * instance, changes are announced through PropertyChanged, and Dispose forwards to an overridable
 * OnDispose hook. OpenURLCommand passes its parameter to OpenURL, which launches the link and logs
 * a launch failure instead of throwing it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Input;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;
using SetACL_Studio.Services;
using SetACL_Studio.Services.Infrastructure;

namespace SetACL_Studio
{
    /// <summary>
    /// Base implementation of view models.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Returns the user-friendly name of this object.
        /// Child classes can set this property to a new value,
        /// or override it to determine the value on-demand.
        /// </summary>
        public virtual String DisplayName 
        { get; protected set; }

        #region Service Helpers

        /// <summary>
        /// Every view model resolves from the same process-wide container, and the class constraint
        /// limits requests to reference-type contracts.
        /// </summary>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            return ServiceContainer.Instance.GetService<TServiceContract>();
        }

        #endregion // Service Helpers
        #region Debugging Aides

        /// <summary>
        /// Warns the developer if this object does not have
        /// a public property with the specified name. This 
        /// method does not exist in a Release build.
        /// </summary>
        [Conditional("DEBUG")]
        [DebuggerStepThrough]
        public void VerifyPropertyName(String propertyName)
        {
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] == null)
            {
                // With ThrowOnInvalidPropertyName at its default of false, an unknown name is
                // detected here but nothing is raised.
                string msg = "Invalid property name: " + propertyName;

                if (this.ThrowOnInvalidPropertyName)
                    throw new NotSupportedException(msg);
            }
        }

        /// <summary>
        /// Returns whether an exception is thrown
        /// when an invalid property name is passed to the VerifyPropertyName method.
        /// The default value is false.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName
        { get; private set; }

        #endregion // Debugging Aides

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised when a property on this object has a new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">The property that has a new value.</param>
        public virtual void OnPropertyChanged(String propertyName)
        {
            // VerifyPropertyName is Conditional("DEBUG"), so this call is stripped from release
            // builds and names are then never checked.
            this.VerifyPropertyName(propertyName);

            // With no subscribers, no event args are created and nothing is raised.
            if (PropertyChanged != null)
            {
                var e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }

        #endregion // INotifyPropertyChanged Members
        #region IDisposable Members

        /// <summary>
        /// Invoked when this object is being removed from the application
        /// and will be subject to garbage collection.
        /// </summary>
        public void Dispose()
        {
            // Dispose holds no cleanup of its own, so subclasses release handlers by overriding
            // OnDispose.
            this.OnDispose();
        }

        /// <summary>
        /// Child classes can override this method to perform
        /// clean-up logic, such as removing event handlers.
        /// </summary>
        protected virtual void OnDispose()
        {
        }

        #endregion // IDisposable Members

        public ICommand OpenURLCommand
        {
            // Each read builds a new RelayCommand, and a non-string parameter becomes null through
            // the as cast, which OpenURL then rejects.
            get { return new RelayCommand(param => OpenURL(param as string)); }
        }

        /// <summary>
        /// Opens the specified URL in the default browser.
        /// </summary>
        /// <param name="url">the URL to be opened</param>
        protected void OpenURL(string url)
        {
            // Null and empty strings alike throw ArgumentNullException before any process starts.
            if (String.IsNullOrEmpty(url))
                throw new ArgumentNullException("url");

            try
            {
                // With only a file name given, ProcessStartInfo uses the shell, so the URL opens
                // in the system's registered handler.
                Process.Start(new ProcessStartInfo(url));
            }
            catch (SystemException exception)
            {
                // Only SystemException is caught; it is sent as an error log item holding the URL
                // and exception message, and the method returns normally.
                App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, new string[] { "Opening the URL '" + url + "' failed with " + exception.Message }));
            }
        }
    }
}
