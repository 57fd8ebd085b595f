namespace SetACL_Studio.Helpers
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Raises change notifications on the UI dispatcher so that WPF bindings can observe changes
    /// made from worker threads.
    /// </summary>
    public class DispatcherObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher;

        /// <summary>
        /// Must be constructed on the UI thread because the dispatcher is taken from
        /// Application.Current at this point.
        /// </summary>
        public DispatcherObservableCollection()
        {
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                throw new InvalidOperationException("The observable collection must be created from a UI thread.");
            }

            _dispatcher = Application.Current.Dispatcher;
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Notification is posted asynchronously, so by the time handlers run the collection
            // may have changed again.
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new Action<PropertyChangedEventArgs>(base.OnPropertyChanged), e);
                return;
            }

            base.OnPropertyChanged(e);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (!_dispatcher.CheckAccess())
            {
                _dispatcher.BeginInvoke(new Action<NotifyCollectionChangedEventArgs>(base.OnCollectionChanged), e);
                return;
            }

            base.OnCollectionChanged(e);
        }
    }
}
