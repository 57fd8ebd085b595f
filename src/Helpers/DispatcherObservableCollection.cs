namespace SetACL_Studio.Helpers
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Threading;

    /// <summary>
    /// Makes changes and raises their notifications on the UI dispatcher so that WPF bindings can
    /// observe changes made from worker threads.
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

        /// <summary>
        /// A worker thread waits until the UI thread has made the change and handled its
        /// notifications, so the UI never reads the list while it changes.
        /// </summary>
        private void ChangeOnDispatcher(Action change)
        {
            if (_dispatcher.CheckAccess())
            {
                change();
                return;
            }

            _dispatcher.Invoke(change);
        }

        protected override void InsertItem(int index, T item)
        {
            ChangeOnDispatcher(() => base.InsertItem(index, item));
        }

        protected override void RemoveItem(int index)
        {
            ChangeOnDispatcher(() => base.RemoveItem(index));
        }

        protected override void SetItem(int index, T item)
        {
            ChangeOnDispatcher(() => base.SetItem(index, item));
        }

        protected override void MoveItem(int oldIndex, int newIndex)
        {
            ChangeOnDispatcher(() => base.MoveItem(oldIndex, newIndex));
        }

        protected override void ClearItems()
        {
            ChangeOnDispatcher(() => base.ClearItems());
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Changes are made on the UI thread, so only a notification raised elsewhere is
            // posted, asynchronously.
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
