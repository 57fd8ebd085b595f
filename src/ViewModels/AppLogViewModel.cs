/*
 * Collects log entries published on App.Messenger under the LogMessage id and exposes them as a
 * view sorted newest first. The constructor creates the backing collection, takes its default
 * view, installs the comparer and then registers the receiver. The receiver may be called from any
 * thread, so it posts each addition to the UI dispatcher instead of changing the collection
 * directly.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;

using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ViewModels
{
    public class AppLogViewModel : ViewModelBase
    {
        readonly ObservableCollection<AppLogItemViewModel> _items;

        ListCollectionView _itemsView;

        public ICollectionView Items
        {
            get { return _itemsView; }
        }

        /// <summary>
        /// Comparer helper class that sorts the collection by timestamp, newest first.
        /// </summary>
        private class SortNewestFirstHelper : System.Collections.IComparer
        {
            int System.Collections.IComparer.Compare(object x, object y)
            {
                AppLogItemViewModel xvm = x as AppLogItemViewModel;
                AppLogItemViewModel yvm = y as AppLogItemViewModel;

                if (xvm == null && yvm == null)
                    throw new ArgumentException("Both arguments to Compare cannot be null!");

                // The arguments are swapped to get descending order: with x at 10:00 and y at
                // 10:05, the result is positive, so x is placed after the newer y.
                return DateTime.Compare(yvm.Timestamp, xvm.Timestamp);
            }
        }

        /// <summary>
        /// Instance of the comparer we will use for sorting.
        /// </summary>
        private static readonly SortNewestFirstHelper sorter = new SortNewestFirstHelper();

        public AppLogViewModel() : base()
        {
            _items = new ObservableCollection<AppLogItemViewModel>();
            // CustomSort exists only on ListCollectionView, which is the default view WPF creates
            // for an ObservableCollection, so the cast holds.
            _itemsView = (ListCollectionView)CollectionViewSource.GetDefaultView(_items);
            _itemsView.CustomSort = sorter;
            App.Messenger.Register<LogItem>(Constants.MessageIds.LogMessage, LogItemReceiver);
        }

        public void LogItemReceiver(LogItem logItem)
        {
            if (logItem == null)
                return;

            // BeginInvoke returns at once, so the item shows up in Items a little later, on the UI
            // thread at DataBind priority.
            Application.Current.Dispatcher.BeginInvoke(
                new Action(() => { _items.Add(new AppLogItemViewModel(logItem)); }),
                DispatcherPriority.DataBind);
        }
    }
}
