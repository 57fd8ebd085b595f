/*
 * View model of the main window: the heading and its subtitle naming the object selected in the
 * explorer tree, the undo items shown in the undo panel with the command that undoes one of them,
 * the error text of the status bar, and the View menu's level of detail and hide-inherited choices.
 * Messages and undo list changes may arrive on any thread; the undo list is copied again on the UI
 * thread.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Threading;
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.Models;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;

namespace SetACL_Studio.ViewModels
{
    /// <summary>
    /// DataContext of the main window.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private readonly Dispatcher _dispatcher;
        private string _heading = "";
        private string _headingSubtitle = "";
        private ObservableCollection<UndoItem> _undoItems;
        private bool _errorDisplayVisible;
        private string _errorDisplayText = "";
        private LevelOfDetail _levelOfDetail;
        private bool _hideInherited;

        /// <summary>
        /// Must be created on the UI thread: its dispatcher is the one undo list copies are made on.
        /// </summary>
        public MainWindowViewModel()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;

            _levelOfDetail = App.Config.LevelOfDetail;
            _hideInherited = App.Config.HideInherited;

            _undoItems = App.UndoItemsCopy;
            App.AddUndoItemsObserver(UndoItemsChanged);

            App.Messenger.Register<SystemExplorerObject>(MessageIds.SystemExplorer_SelectedItemChanged, SelectedItemChanged);
            App.Messenger.Register<ErrorDisplayInformation>(MessageIds.SetErrorDisplayVisibility, SetErrorDisplay);
        }

        #region Heading

        /// <summary>
        /// Name of the object selected in the explorer tree.
        /// </summary>
        public string Heading
        {
            get { return _heading; }
            private set
            {
                if (_heading == value) return;
                _heading = value;
                OnPropertyChanged("Heading");
            }
        }

        /// <summary>
        /// Tree path of the object selected in the explorer tree.
        /// </summary>
        public string HeadingSubtitle
        {
            get { return _headingSubtitle; }
            private set
            {
                if (_headingSubtitle == value) return;
                _headingSubtitle = value;
                OnPropertyChanged("HeadingSubtitle");
            }
        }

        private void SelectedItemChanged(SystemExplorerObject selectedObject)
        {
            if (selectedObject == null) return;

            Heading = selectedObject.DisplayName;
            HeadingSubtitle = selectedObject.TreePath;
        }

        #endregion

        #region Undo

        /// <summary>
        /// Copy of the global undo list, replaced on the UI thread whenever the global list changes.
        /// </summary>
        public ObservableCollection<UndoItem> UndoItems
        {
            get { return _undoItems; }
        }

        /// <summary>
        /// Runs on the thread that changed the global list, which still holds its lock; the copy is
        /// therefore taken later on the UI thread.
        /// </summary>
        private void UndoItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _dispatcher.BeginInvoke(new Action(() =>
            {
                _undoItems = App.UndoItemsCopy;
                OnPropertyChanged("UndoItems");
            }));
        }

        /// <summary>
        /// Takes the UndoItem to undo as parameter and sends it to whoever undoes its kind of action.
        /// </summary>
        public ICommand UndoCommand
        {
            get
            {
                return new RelayCommand(param => Undo(param as UndoItem));
            }
        }

        private void Undo(UndoItem undoItem)
        {
            if (undoItem == null) return;

            switch (undoItem.Action)
            {
                case UndoAction.SD:
                    App.Messenger.NotifyColleagues(MessageIds.DoUndo_SD, undoItem);
                    break;
                case UndoAction.Rename:
                    App.Messenger.NotifyColleagues(MessageIds.DoUndo_Rename, undoItem);
                    break;
                case UndoAction.Create:
                    App.Messenger.NotifyColleagues(MessageIds.DoUndo_CreateSubcontainer, undoItem);
                    break;
                default:
                    // the programmer forgot to handle an action ...
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, "Unknown undo action '" + undoItem.Action + "'"));
                    break;
            }
        }

        #endregion

        #region Error display

        /// <summary>
        /// Whether the status bar shows an error text.
        /// </summary>
        public bool ErrorDisplayVisible
        {
            get { return _errorDisplayVisible; }
            private set
            {
                if (_errorDisplayVisible == value) return;
                _errorDisplayVisible = value;
                OnPropertyChanged("ErrorDisplayVisible");
            }
        }

        /// <summary>
        /// The error text shown in the status bar.
        /// </summary>
        public string ErrorDisplayText
        {
            get { return _errorDisplayText; }
            private set
            {
                if (_errorDisplayText == value) return;
                _errorDisplayText = value;
                OnPropertyChanged("ErrorDisplayText");
            }
        }

        private void SetErrorDisplay(ErrorDisplayInformation info)
        {
            if (info == null) return;

            ErrorDisplayText = info.Text;
            ErrorDisplayVisible = info.Visible;
        }

        #endregion

        #region View menu

        public bool IsLevelOfDetailNormal
        {
            get { return _levelOfDetail == LevelOfDetail.Normal; }
        }

        public bool IsLevelOfDetailDetailed
        {
            get { return _levelOfDetail == LevelOfDetail.Detailed; }
        }

        public bool IsLevelOfDetailVerbose
        {
            get { return _levelOfDetail == LevelOfDetail.Verbose; }
        }

        /// <summary>
        /// Takes the new LevelOfDetail as parameter.
        /// </summary>
        public ICommand SetLevelOfDetailCommand
        {
            get
            {
                return new RelayCommand(param => SetLevelOfDetail((LevelOfDetail)param), param => param is LevelOfDetail);
            }
        }

        private void SetLevelOfDetail(LevelOfDetail levelOfDetail)
        {
            _levelOfDetail = levelOfDetail;
            OnPropertyChanged("IsLevelOfDetailNormal");
            OnPropertyChanged("IsLevelOfDetailDetailed");
            OnPropertyChanged("IsLevelOfDetailVerbose");

            App.Messenger.NotifyColleagues(MessageIds.LevelOfDetail_ChangedInUI, levelOfDetail);
        }

        public bool HideInherited
        {
            get { return _hideInherited; }
        }

        public ICommand ToggleHideInheritedCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    _hideInherited = !_hideInherited;
                    OnPropertyChanged("HideInherited");

                    App.Messenger.NotifyColleagues(MessageIds.HideInherited_ChangedInUI, _hideInherited);
                });
            }
        }

        #endregion
    }
}
