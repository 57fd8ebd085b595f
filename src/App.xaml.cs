/*
 * Holds process-wide state as static members: a messenger, an undo list guarded by locks on
 * itself, the application log view model, the configuration, and lazily computed admin, domain and
 * version values. OnStartup first routes the dispatcher, AppDomain and ThreadFactory error sources
 * into one handler, so that failures in the rest of startup are also caught. It then shows the
 * splash screen, sets the start window, injects services, sets the error mode and starts the
 * restart registration on a background thread. Every unhandled exception ends the same way: a
 * details dialog is shown on the UI thread, then the application shuts down.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Authentication;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using SetACL_Studio.Helpers;
using SetACL_Studio.Helpers.Updater;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;
using SetACL_Studio.Services;
using SetACL_Studio.Services.Infrastructure;
using SetACL_Studio.Services.ModalWindow;
using SetACL_Studio.ViewModels;

using Strings = SetACL_Studio.Resources.Strings;
using SetACL_Studio.WinAPI;

namespace SetACL_Studio
{
    public partial class App : Application
    {
        static readonly Messenger _messenger = new Messenger();
        /// <summary>
        /// Shared across threads; every read, write and subscription locks on this collection
        /// instance itself.
        /// </summary>
        static readonly ObservableCollection<UndoItem> _undoItems = new ObservableCollection<UndoItem>();
        /// <summary>
        /// Must stay below _messenger, because static initializers run in textual order and the
        /// AppLogViewModel constructor registers with App.Messenger; if this line came first, that
        /// call would find a null messenger and type initialization would fail.
        /// </summary>
        static readonly AppLogViewModel _appLogViewModel = new AppLogViewModel();
        static readonly Config _config = new Config();
        /// <summary>
        /// Created on first read of ApplicationVersion, guarded by _currentConfigLocker.
        /// </summary>
        static UpdaterConfiguration _currentConfig = null;
        static readonly object _currentConfigLocker = new object();

        /// <summary>
        /// Gets the Messenger instance associated with this App instance.
        /// </summary>
        /// <value>
        /// The Messenger instance associated with this App instance.
        /// </value>
        public static Messenger Messenger
        {
            get { return _messenger; }
        }

        public static ObservableCollection<UndoItem> UndoItemsCopy
        {
            get
            {
                lock (_undoItems)
                {
                    // Hands out a copy taken under the lock, so callers can enumerate it while
                    // other threads add or remove items; changes to the copy never reach the
                    // global list.
                    return new ObservableCollection<UndoItem>(_undoItems);
                }
            }
        }

        /// <summary>
        /// Add and Remove raise CollectionChanged synchronously, so an observer runs on whatever
        /// thread called AddUndoItem or RemoveUndoItem, while that thread still holds the lock.
        /// </summary>
        public static void AddUndoItemsObserver(NotifyCollectionChangedEventHandler observer)
        {
            lock (_undoItems)
            {
                _undoItems.CollectionChanged += observer;
            }
        }

        /// <summary>
        /// Adds the specified undo item to the global collection. This is thread-safe.
        /// </summary>
        /// <param name="undoItem">The item to add.</param>
        public static void AddUndoItem(UndoItem undoItem)
        {
            lock (_undoItems)
            {
                _undoItems.Add(undoItem);
            }
        }

        /// <summary>
        /// Removes the specified undo item from the global collection. This is thread-safe.
        /// </summary>
        /// <param name="undoItem">The item to remove.</param>
        public static void RemoveUndoItem(UndoItem undoItem)
        {
            lock (_undoItems)
            {
                _undoItems.Remove(undoItem);
            }
        }

        /// <summary>
        /// Gets the global configuration.
        /// </summary>
        public static Config Config
        {
            get { return _config; }
        }

        public static AppLogViewModel AppLogViewModel
        {
            get { return _appLogViewModel; }
        }

        /// <summary>
        /// Indicates if current user has administrator privileges.
        /// </summary>
        /// <value>
        /// True if current user has administrator privileges, false otherwise.
        /// </value>
        public static bool IsUserAdmin
        {
            get
            {
                // The first read asks UserAccounts.IsCurrentUserAdmin; every later read returns
                // the cached result.
                if (_isUserAdminDetermined) return _isUserAdmin;
                _isUserAdmin = UserAccounts.IsCurrentUserAdmin();
                _isUserAdminDetermined = true;
                return _isUserAdmin;
            }
        }

        private static bool _isUserAdmin;
        private static bool _isUserAdminDetermined;


        /// <summary>
        /// Gets the flag indicating if computer running the application is a member of a domain.
        /// </summary>
        /// <value>
        /// Flag indicating if computer running the application is a member of a domain.
        /// </value>
        public static bool IsComputerDomainJoined
        {
            // True unless 'Domain.GetComputerDomain()' throws an 'ActiveDirectoryObjectNotFoundException'
            // or an 'AuthenticationException'.
            get
            {
                if (_isDomainJoinedDetermined) return _isDomainJoined;

                // Starts as joined and switches to false only for the two caught exception types;
                // any other exception leaves _isDomainJoinedDetermined false, so the next read
                // tries again.
                _isDomainJoined = true;
                try
                {
                    Domain.GetComputerDomain().Dispose();
                }
                catch (ActiveDirectoryObjectNotFoundException)
                {
                    _isDomainJoined = false;
                }
                catch (AuthenticationException)
                {
                    _isDomainJoined = false;
                }

                _isDomainJoinedDetermined = true;
                return _isDomainJoined;
            }
        }

        private static bool _isDomainJoined;
        private static bool _isDomainJoinedDetermined;


        /// <summary>
        /// Gets the application version using the same format as the 'Version.ToString(3)'.
        /// </summary>
        /// <value>
        /// The application version formatted like this: 'Major.Minor.Build'.
        /// </value>
        public static string ApplicationVersion
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the configuration
                // exists, and the inner test stops two threads that both passed the outer test
                // from each constructing one.
                if (_currentConfig == null)
                {
                    lock (_currentConfigLocker)
                    {
                        if (_currentConfig == null)
                        {
                            _currentConfig = new UpdaterConfiguration(null);
                        }
                    }
                }
                Version installedVersion = new Version(_currentConfig.InstalledVersion);
                string appVersion = installedVersion.Major + "." + installedVersion.Minor + "." + installedVersion.Build;
                if (Constants.IsBeta) appVersion += " beta";
                return appVersion;
            }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            #region Setup unhandled exception handling.
            // Unhandled exceptions from the WPF dispatcher thread (GUI).
            Dispatcher.CurrentDispatcher.UnhandledException += DispatcherUnhandledExceptionHandler;

            // Unhandled exceptions from the primary AppDomain.
            AppDomain.CurrentDomain.UnhandledException += AppDomainUnhandledExceptionHandler;

            // Unhandled exceptions from the SetACL Studio thread factory.
            ThreadFactory.Instance.Error += ThreadFactoryUnhandledExceptionHandler;
            #endregion

            // Show the splash screen.
            var splashScreen = new SplashScreen("Images/Splash-Screen.png");
            // With autoClose, WPF closes the splash screen by itself once the application has
            // loaded.
            splashScreen.Show(autoClose: true, topMost: true);

            // Assigned before base.OnStartup so that WPF opens MainWindow.xaml as the first
            // window.
            StartupUri = new Uri("MainWindow.xaml", UriKind.Relative);

            // Inject remaining services (GUI level).
            ServiceInjector.InjectServices();

            // Prevent the system from displaying the critical-error-handler message box.
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms680621.aspx
            General.SetErrorMode(General.ErrorModes.SEM_FAILCRITICALERRORS);

            // Register the application for restart.
            ThreadFactory.Instance.Start(() =>
            {
                // Runs on a ThreadFactory thread at below-normal priority, off the UI thread; an
                // exception here reaches ThreadFactoryUnhandledExceptionHandler through the Error
                // subscription made above.
                Thread.CurrentThread.Priority = ThreadPriority.BelowNormal;
                ApplicationRestart.Instance.RegisterApplicationRestart("/restart", ApplicationRestart.RestartRestrictions.None);
            });

            base.OnStartup(e);
        }

        private static void AppDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            // ExceptionObject need not be an Exception; in that case the cast yields null and
            // UnhandledExceptionHandler returns without acting.
            if (args == null) return;

            // This handles unhandled exceptions from the 'primary AppDomain'.
            // http://msdn.microsoft.com/en-us/library/hh324761(v=vs.110).aspx
            UnhandledExceptionHandler(args.ExceptionObject as Exception);
        }

        private static void DispatcherUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            // Handled is set only after UnhandledExceptionHandler returns, and by then the dialog
            // has run and shutdown has been requested.
            if (args == null) return;

            // This handles unhandled exceptions from the main thread that WPF created to be the UI thread.
            // http://msdn.microsoft.com/en-us/library/system.windows.threading.dispatcher.unhandledexception(v=vs.110).aspx
            UnhandledExceptionHandler(args.Exception);

            // Prevent default unhandled exception processing.
            // So that instead of crash dialog we show own dialog with details.
            args.Handled = true;
        }

        private void ThreadFactoryUnhandledExceptionHandler(System.Threading.Tasks.Task task, Exception ex)
        {
            if (ex == null) return;

            // This handles 'Task.Exception' objects for tasks that are not run on the main UI thread (GUI).
            UnhandledExceptionHandler(ex);
        }

        /// <summary>
        /// Builds and shows the dialog on the UI thread, then shuts down. When called from a
        /// background thread, Dispatcher.Invoke blocks that thread until the delegate returns.
        /// </summary>
        private static void UnhandledExceptionHandler(Exception e)
        {
            if (e == null) return;

            Action displayExceptionDetailsDelegate = new Action(() =>
            {
                var modalWindowService = ServiceContainer.Instance.GetService<IModalWindowService>();

                // If the container returns no modal window service, no dialog appears, but the
                // shutdown below still runs.
                if (modalWindowService != null)
                {
                    // The resource string takes six arguments in this order: type, message,
                    // source, stack trace, target site (empty for an exception never thrown), and
                    // the inner exception message, or an empty string when there is no inner
                    // exception.
                    string errorMessage = string.Format(Strings.Dialog_ApplicationError_UnhandledException_Message_6var,
                        e.GetType().ToString(),
                        e.Message,
                        e.Source,
                        e.StackTrace,
                        e.TargetSite != null ? e.TargetSite.ToString() : "",
                        e.InnerException != null ? e.InnerException.Message : ""
                    );

                    ApplicationErrorViewModel vm = new ApplicationErrorViewModel();

                    vm.Heading = Strings.Dialog_ApplicationError_UnhandledException_Heading;
                    vm.Heading2 = Strings.Dialog_ApplicationError_UnhandledException_Heading2;
                    vm.ErrorMessage = errorMessage;

                    // An IOException whose stack trace mentions GetTempFileName gets an extra
                    // explanation appended to the second heading after a blank line.
                    if (e is System.IO.IOException && e.StackTrace.Contains("GetTempFileName"))
                    {
                        vm.Heading2 = vm.Heading2 + "\n\n" +
                            Strings.Dialog_ApplicationError_UnhandledException_Heading2_GetTempFileName;
                    }

                    modalWindowService.Show(Strings.Dialog_ApplicationError_Title, vm, hideMinMaxButtons: true, canResize: true);
                }
            });

            if (Application.Current.Dispatcher.CheckAccess())
                displayExceptionDetailsDelegate();
            else
                Application.Current.Dispatcher.Invoke(displayExceptionDetailsDelegate);


            // Application.Shutdown must run on the application's dispatcher thread, so calls from
            // other threads are marshalled there.
            if (Application.Current != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                    Application.Current.Shutdown();
                else
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Application.Current.Shutdown();
                    }));
            }
        }
    }
}
