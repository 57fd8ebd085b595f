using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using SetACL_Studio.Attached_Behaviors;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using SetACL_Studio.WinAPI;

namespace SetACL_Studio.ExplorerTreeView.ViewModels
{
    [SuppressMessage("Microsoft.StyleCop.CSharp.NamingRules", "SA1310:FieldNamesMustNotContainUnderscore", Justification = "Reviewed.")]
    public class ObjectBaseViewModel : ViewModelBase, ILoadChildrenStatus, ISearchableProperty
    {
        private readonly ObjectBase _objectBase;
        private ObservableCollection<ObjectBaseViewModel> _children;
        private ListCollectionView _childrenView;
        private readonly ObjectBaseViewModel _parent;
        private bool _isExpanded;
        private bool _isSelected;
        private bool _isFocused;
        /// <summary>
        /// One shared placeholder instance for all nodes. It has no dispatcher and no children
        /// view, so code must compare against it by reference and never treat it as a real node.
        /// </summary>
        private static readonly ObjectBaseViewModel _dummyChild;
        private static readonly SortAscendingHelper sorter = new SortAscendingHelper();
        private bool _initializationFinished;
        /// <summary>
        /// Signalled once the dispatcher-thread part of construction has created _children and
        /// _childrenView. It is then set to null, so waiters must check _initializationFinished
        /// first and only wait while it is false.
        /// </summary>
        private ManualResetEvent _initializationFinishedEvent = new ManualResetEvent(false);
        private readonly ReaderWriterLockSlim _childrenRWLock = new System.Threading.ReaderWriterLockSlim();
        private readonly Dispatcher _dispatcher;
        private readonly SystemExplorerViewModel _systemExplorerVM;
        private bool _isEditingName;
        private string _editableName;

        static ObjectBaseViewModel()
        {
            // Built by the private parameterless constructor, which skips the dispatcher and the
            // messenger registrations.
            _dummyChild = new ObjectBaseViewModel();
        }

        /// <summary>
        /// Constructor for root objects
        /// </summary>
        /// <param name="dispatcher">The dispatcher from the UI thread used for synchronization</param>
        /// <param name="objectBase">The instance of the ObjectBase class wrapped by this view model</param>
        /// <param name="systemExplorerVM">The view model of the system explorer this object belongs to</param>
        public ObjectBaseViewModel(Dispatcher dispatcher, ObjectBase objectBase, SystemExplorerViewModel systemExplorerVM)
            : this(dispatcher, objectBase, null, systemExplorerVM)
        { }

        /// <summary>
        /// Constructor for the _dummyChild object
        /// </summary>
        private ObjectBaseViewModel()
        {
            // Placeholder data only; this object is never renamed, deleted or loaded.
            _objectBase = new VirtualObject(1, string.Empty, "DUMMY", ObjectTypes.Undefined, IconTypes.Undefined);
            // The event is signalled before the flag is set, so anyone who saw the flag as false
            // and then waits is still released.
            _initializationFinishedEvent.Set();
            _initializationFinished = true;
            // Dropping the event marks initialization as done for good; every reader checks
            // _initializationFinished before touching this field.
            _initializationFinishedEvent = null;
        }

        /// <summary>
        /// Initializes a new instance of the ObjectBaseViewModel class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher from the UI thread used for synchronization</param>
        /// <param name="objectBase">The instance of the ObjectBase class wrapped by this view model</param>
        /// <param name="parent">The view model of this object's parent object</param>
        /// <param name="systemExplorerVM">The view model of the system explorer this object belongs to</param>
        private ObjectBaseViewModel(Dispatcher dispatcher, ObjectBase objectBase, ObjectBaseViewModel parent, SystemExplorerViewModel systemExplorerVM)
        {
            if (dispatcher == null)
            {
                throw new ArgumentException("Argument must not be null", "dispatcher");
            }

            if (objectBase == null)
            {
                throw new ArgumentException("Argument must not be null", "objectBase");
            }

            if (systemExplorerVM == null)
            {
                throw new ArgumentException("Argument must not be null", "systemExplorerVM");
            }

            _objectBase = objectBase;
            _parent = parent;
            _dispatcher = dispatcher;
            _systemExplorerVM = systemExplorerVM;

            // Forwards the model's availability changes to the bound UI through the IsUnavailable
            // property.
            _objectBase.IsUnavailableChangedEvent += delegate { IsUnavailableChanged(); };

            // Every node subscribes to undo messages. Each handler then checks whether the undo
            // item refers to its own path and ignores it otherwise.
            App.Messenger.Register<UndoItem>(MessageIds.DoUndo_Rename, UndoRename);
            App.Messenger.Register<UndoItem>(MessageIds.DoUndo_CreateSubcontainer, UndoCreateSubcontainer);

            CheckForChildren = CheckForChildrenStates.NotStarted;

            // The collection and its default view have to be created on the UI thread, because
            // CollectionViewSource and ObservableCollection bindings are tied to the dispatcher
            // that owns them.
            Action action = delegate
            {
                _childrenRWLock.EnterWriteLock();
                try
                {
                    _children = new ObservableCollection<ObjectBaseViewModel>();
                }
                finally
                {
                    _childrenRWLock.ExitWriteLock();
                }

                // A read lock is enough here: the view wraps the collection but does not change
                // it.
                _childrenRWLock.EnterReadLock();
                try
                {
                    _childrenView = (ListCollectionView)CollectionViewSource.GetDefaultView(_children);
                }
                finally
                {
                    _childrenRWLock.ExitReadLock();
                }

                // Sorting puts containers first, then orders by name.
                _childrenView.CustomSort = sorter;

                // Same order as in the dummy constructor: signal first, then set the flag, then
                // release the event.
                _initializationFinishedEvent.Set();
                _initializationFinished = true;
                _initializationFinishedEvent = null;
            };

            // If this runs on the UI thread, it runs directly. Calling Invoke from the UI thread
            // back onto itself is not needed.
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Gets the collection of child objects. 
        /// 
        /// Note: this is not asynchronous. The main reason for this that it is accessed from a 
        /// WPF attached behavior (namely: KeyboardNavigation.cs). In theory this can be made 
        /// asynchronous, but why bother?
        /// </summary>
        /// <value>A collection of view model objects.</value>
        public ICollectionView Children
        {
            get
            {
                // The placeholder has no view of its own, so it reports no children.
                if (this == _dummyChild)
                {
                    return null;
                }

                if (!_initializationFinished)
                {
                    // Blocks until the UI-thread part of the constructor has run, while still
                    // pumping the dispatcher. This avoids a deadlock when the constructor's Invoke
                    // is waiting on the UI thread.
                    WPF.NonUIBlockingWaitForEvent(_initializationFinishedEvent, _dispatcher);
                }

                if (!IsContainer)
                {
                    return null;
                }

                // The background check runs at most once per node. After that, the same view is
                // returned, filled or not.
                if (CheckForChildren != CheckForChildrenStates.NotStarted)
                {
                    return _childrenView;
                }

                if (LoadChildrenFinished)
                {
                    return _childrenView;
                }

                // Asks HasChildren on a worker thread, because for file systems, remote machines
                // or the registry this call can be slow. The view is returned at once and fills in
                // later.
                ThreadFactory.Instance.Start(delegate
                {
                    // A second getter call can queue another worker before the state changes. This
                    // check and the assignment below are not atomic, so two workers can still both
                    // get past it.
                    if (CheckForChildren != CheckForChildrenStates.NotStarted)
                    {
                        return;
                    }

                    CheckForChildren = CheckForChildrenStates.Started;

                    bool hasChildren = _objectBase.HasChildren;

                    // Neither children nor a denied access state to show, so no dummy child is
                    // added and no expander appears.
                    if (!hasChildren && !_objectBase.IsAccessDenied)
                    {
                        // Object has no children, nor is it access denied
                        CheckForChildren = CheckForChildrenStates.Finished;
                        return;
                    }

                    Action addDummyChild2UI = delegate
                    {
                        _childrenRWLock.EnterUpgradeableReadLock();
                        try
                        {
                            // Only add the dummy while the real list is empty. The check is
                            // repeated under the write lock, because LoadChildren may have filled
                            // the list meanwhile. The check also skips nodes already expanded,
                            // since they load real children.
                            if (hasChildren && (_children.Count == 0))
                            {
                                _childrenRWLock.EnterWriteLock();
                                try
                                {
                                    if (_children.Count == 0 && !IsExpanded)
                                    {
                                        _children.Add(_dummyChild);
                                        HasDummyChild = true;
                                    }
                                }
                                finally
                                {
                                    _childrenRWLock.ExitWriteLock();
                                }
                            }
                            else
                            {
                                // The node has no visible children but access was denied. Raise
                                // the property change so the UI can show the denied state.
                                if (_objectBase.IsAccessDenied)
                                {
                                    OnPropertyChanged("IsAccessDenied");
                                }
                            }
                        }
                        finally
                        {
                            _childrenRWLock.ExitUpgradeableReadLock();
                        }

                        CheckForChildren = CheckForChildrenStates.Finished;
                    };

                    if (_dispatcher.CheckAccess())
                    {
                        addDummyChild2UI();
                    }
                    else
                    {
                        _dispatcher.Invoke(addDummyChild2UI);
                    }
                });

                return _childrenView;
            }
        }

        /// <summary>
        /// Gets the name of the object.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get
            {
                return _objectBase.Name;
            }
        }

        /// <summary>
        /// Gets or sets a copy of Name used while renaming an object
        /// </summary>
        /// <value>The editable name.</value>
        public string EditableName
        {
            get
            {
                return _editableName;
            }

            set
            {
                if (_editableName == value)
                {
                    return;
                }

                _editableName = value;
                OnPropertyChanged("EditableName");
            }
        }

        /// <summary>
        /// Renames a file, directory or registry key depending on the object's type
        /// </summary>
        /// <param name="newName">the new name</param>
        /// <param name="noUndo">whether or not to offer undo functionality</param>
        /// <returns>success?</returns>
        private bool Rename(string newName, bool noUndo)
        {
            // An empty name or an unchanged name counts as success and does nothing. This way,
            // confirming an edit without changes does not show an error.
            if (_objectBase.Name == newName || string.IsNullOrEmpty(newName))
            {
                return true;
            }

            var result = false;
            // Path: swap the last element for the new name. For example, "C:\a\old" with newName
            // "new" gives "C:\a\new". If there is no parent element, the path is newName alone.
            var newPath = FileSystemHelpers.StripLastPathElement(_objectBase.Path);

            if (string.IsNullOrEmpty(newPath))
            {
                newPath = newName;
            }
            else
            {
                newPath = newPath + "\\" + newName;
            }

            // FullPath is rebuilt the same way. It is kept for the undo item, which registry undo
            // matches on.
            var newFullPath = FileSystemHelpers.StripLastPathElement(_objectBase.FullPath);

            if (string.IsNullOrEmpty(newFullPath))
            {
                newFullPath = newName;
            }
            else
            {
                newFullPath = newFullPath + "\\" + newName;
            }

            if (_objectBase.ObjectType == ObjectTypes.Filesystem)
            {
                result = Filesystem.MoveFileWrapper(_objectBase.Path, newPath);
            }
            else if (_objectBase.ObjectType == ObjectTypes.Registry)
            {
                result = ((RegistryObject)_objectBase).Key.Rename(newName);
            }
            else
            {
                throw new InvalidOperationException("Cannot rename '" + _objectBase.Name + "' (" + _objectBase.ObjectType + ")");
            }

            if (result)
            {
                // Leaving edit mode happens only after success. On failure the edit box stays open
                // so the user can correct the name.
                IsEditingName = false;

                if (!noUndo)
                {
                    // Undo parameters are the old name first, then the new full path. UndoRename
                    // checks this new path against Path for file-system objects, or against
                    // FullPath for registry objects. It then renames back to ActionParams[0].
                    var actionParams = new List<string>();
                    actionParams.Add(_objectBase.Name);
                    actionParams.Add(newFullPath);
                    // _objectBase.Name is read before RenameSubtree changes the path, so it still
                    // holds the old name here.
                    App.AddUndoItem(new UndoItem(UndoAction.Rename, actionParams, null, Strings.MainWindow_Undo_Rename, new string[] { _objectBase.Name }));
                }

                // Child paths hold the parent path as a prefix, so the whole loaded subtree is
                // re-pathed.
                RenameSubtree(newPath);
                OnPropertyChanged("Name");

                if (IsSelected)
                {
                    // The permissions pane keys on the path, so a selected node must announce the
                    // new path.
                    NotifySelectionChanged();
                }

                return true;
            }

            App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Strings.MainWindow_Error_DisplayTextVerbRename + Strings.MainWindow_Error_DisplayTextMain));
            return false;
        }

        /// <summary>
        /// Carrys out the undo action of a previously executed rename action
        /// </summary>
        /// <param name="undoItem">Contains undo information</param>
        private void UndoRename(UndoItem undoItem)
        {
            if (undoItem == null)
            {
                throw new ArgumentNullException("undoItem");
            }

            if (undoItem.ActionParams == null)
            {
                throw new ArgumentNullException("undoItem");
            }

            if (undoItem.Action != UndoAction.Rename)
            {
                throw new InvalidOperationException("UndoRename does not accept actions of type " + undoItem.Action);
            }

            if (undoItem.ActionParams.Count != 2)
            {
                throw new InvalidOperationException("UndoRename needs two action params, not " + undoItem.ActionParams.Count);
            }

            // The node was removed from the tree. Any live node at the same path handles the undo
            // instead.
            if (ToBeGarbageCollected)
            {
                // The object is gone anyway
                return;
            }

            // Every node receives every undo message, so only the node whose current path matches
            // the stored new path acts on it.
            if (_objectBase.ObjectType == ObjectTypes.Filesystem)
            {
                if (_objectBase.Path != undoItem.ActionParams[1])
                {
                    return;
                }
            }
            else if (_objectBase.ObjectType == ObjectTypes.Registry)
            {
                if (_objectBase.FullPath != undoItem.ActionParams[1])
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // Undoing a rename must not add a new undo item.
            var noUndo = true;

            if (Rename(undoItem.ActionParams[0], noUndo))
            {
                // The undo item is only removed when the rename back succeeds. On failure it stays
                // available.
                App.RemoveUndoItem(undoItem);
                App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, string.Empty));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the name of the object is currently being edited
        /// </summary>
        public bool IsEditingName
        {
            get
            {
                return _isEditingName;
            }

            set
            {
                if (_isEditingName == value)
                {
                    return;
                }

                if (value)
                {
                    // Copy the name into the edit buffer every time editing starts, so text left
                    // over from an earlier cancelled edit is not shown.
                    EditableName = Name;
                }

                _isEditingName = value;
                OnPropertyChanged("IsEditingName");
            }
        }

        /// <summary>
        /// Gets a RelayCommand invoked to prepare the object's name to be renamed
        /// </summary>
        public ICommand EnableRenameCommand
        {
            get
            {
                return new RelayCommand(param =>
                {
                    IsEditingName = true;
                });
            }
        }

        /// <summary>
        /// Gets a RelayCommand invoked when renaming is aborted
        /// </summary>
        public ICommand CancelRenameCommand
        {
            get
            {
                return new RelayCommand(delegate(object param)
                {
                    IsEditingName = false;
                });
            }
        }

        /// <summary>
        /// Gets a RelayCommand invoked to start the actual renaming action
        /// </summary>
        public ICommand EditingFinishedOK
        {
            get
            {
                return new RelayCommand(delegate(object param)
                {
                    var noUndo = false;
                    // On failure, Rename has already shown the error. Edit mode is ended here in
                    // either case.
                    Rename(EditableName, noUndo);
                    IsEditingName = false;
                });
            }
        }

        /// <summary>
        /// Gets a RelayCommand invoked when the Delete context menu item is chosen
        /// </summary>
        public ICommand DeleteCommand
        {
            get
            {
                return new RelayCommand(delegate(object param)
                {
                    var askForConfirmation = true;
                    Delete(askForConfirmation);
                });
            }
        }

        /// <summary>
        /// Carrys out the actual deletion (in existance for the benefit of undo)
        /// </summary>
        /// <param name="askForConfirmation">whether or not to ask for confirmation. The undo action never does this.</param>
        /// <returns>success?</returns>
        public bool Delete(bool askForConfirmation = true)
        {
            // Starts as nonzero, so a branch that does not set retval counts as failure. Zero
            // means success.
            int retval = 1;

            if (askForConfirmation)
            {
                string question = Strings.SystemExplorerTreeView_Button_Delete_ConfirmationText;

                try
                {
                    // The resource string can hold a placeholder for the path. A malformed
                    // translation only brings back the unformatted text with a prefix, and does
                    // not throw.
                    question = string.Format(System.Globalization.CultureInfo.InvariantCulture, question, _objectBase.FullPath);
                }
                catch (FormatException)
                {
                    // Fall back to basic string in .cs
                    question = Strings.Errors_StringFormatFailed + question;
                }

                // Anything other than OK, such as Cancel or closing the dialog, aborts without
                // deleting.
                var result = MessageDialog.Show(_dispatcher, question, Strings.MainWindow_Title);

                if (result != MessageDialog.DialogResults.OK)
                {
                    return false;
                }
            }

            if (_objectBase.ObjectType == ObjectTypes.Filesystem)
            {
                if (_objectBase.IsContainer)
                {
                    retval = HKBase.Instance.DeleteDirectoryWrapper(_objectBase.Path, false, false, false, false);
                }
                else
                {
                    retval = HKBase.Instance.DeleteFileWrapper(_objectBase.Path, false, false, false);
                }
            }
            else if (_objectBase.ObjectType == ObjectTypes.Registry)
            {
                retval = ((RegistryObject)_objectBase).Key.Delete();
            }
            else
            {
                throw new InvalidOperationException("Cannot delete '" + _objectBase.Name + "' (" + _objectBase.ObjectType + ")");
            }

            if (retval == 0)
            {
                // Select the parent before reloading. The reload drops this node from the parent's
                // children, so selection must move first. _parent is dereferenced here, so root
                // objects must not reach this point; the context menu disables Delete for them.
                _parent.IsSelected = true;
                _parent.ReLoadChildren();
                return true;
            }

            App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Strings.MainWindow_Error_DisplayTextVerbDelete + Strings.MainWindow_Error_DisplayTextMain));
            return false;
        }

        /// <summary>
        /// Carrys out the undo action of a previously executed create subcontainer action
        /// </summary>
        /// <param name="undoItem">a UndoItem instance</param>
        private void UndoCreateSubcontainer(UndoItem undoItem)
        {
            if (undoItem == null)
            {
                throw new ArgumentNullException("undoItem");
            }

            if (undoItem.ActionParams == null)
            {
                throw new ArgumentNullException("undoItem");
            }

            if (undoItem.Action != UndoAction.Create)
            {
                throw new InvalidOperationException("UndoCreateSubcontainer does not accept actions of type " + undoItem.Action);
            }

            if (undoItem.ActionParams.Count != 1)
            {
                throw new InvalidOperationException("UndoCreateSubcontainer needs one action param, not " + undoItem.ActionParams.Count);
            }

            if (ToBeGarbageCollected)
            {
                // The object is gone anyway
                return;
            }

            // Only the node whose path equals the created container's path deletes it. Every other
            // node ignores the message.
            if (_objectBase.ObjectType == ObjectTypes.Filesystem)
            {
                if (_objectBase.Path != undoItem.ActionParams[0])
                {
                    return;
                }
            }
            else if (_objectBase.ObjectType == ObjectTypes.Registry)
            {
                if (_objectBase.FullPath != undoItem.ActionParams[0])
                {
                    return;
                }
            }
            else
            {
                return;
            }

            // Undo deletes without a prompt, and removes the undo item only if the delete
            // succeeds.
            var askForConfirmation = false;

            if (Delete(askForConfirmation))
            {
                App.RemoveUndoItem(undoItem);
                App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, string.Empty));
            }
        }

        /// <summary>
        /// Gets a RelayCommand invoked when the "Create subcontainer" context menu item is chosen
        /// </summary>
        public ICommand CreateSubcontainerCommand
        {
            get
            {
                return new RelayCommand(delegate(object param)
                {
                    CreateSubcontainer();
                });
            }
        }

        /// <summary>
        /// Gets the context menu header for the "Create subcontainer" context menu item
        /// </summary>
        /// <value>A translated string</value>
        public string MenuHeaderCreateSubcontainer
        {
            get
            {
                if (_objectBase.ObjectType == ObjectTypes.Filesystem)
                {
                    return Strings.ContextMenu_CreateDirectory;
                }

                if (_objectBase.ObjectType == ObjectTypes.Registry)
                {
                    return Strings.ContextMenu_CreateKey;
                }

                // Only file-system and registry nodes offer this menu item, which
                // ContextMenuEnabled guarantees. Any other type throws.
                throw new ArgumentOutOfRangeException("MenuHeaderCreateSubcontainer: object type must be FS or reg");
            }
        }

        /// <summary>
        /// Creates a new directory or key under this node, picking a free name. If "Name" is taken
        /// it tries "Name (1)" through "Name (999)". On success it records an undo item and opens
        /// the new child for renaming.
        /// </summary>
        public bool CreateSubcontainer()
        {
            // Nonzero until a create call succeeds. The final check treats zero as success for
            // both kinds of object.
            int retval = 1;
            string newObjectName;
            string newObjectDefaultName;
            string newObjectPath = string.Empty;

            if (_objectBase.ObjectType == ObjectTypes.Filesystem)
            {
                newObjectName = Strings.Name_NewDirectory;
                newObjectDefaultName = newObjectName;
                var newFSObjectPath = _objectBase.Path.TrimEnd('\\') + "\\" + newObjectName;

                const bool noUndo = false;
                retval = Filesystem.CreateDirectoryWrapper(newFSObjectPath, noUndo);

                if (retval == (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_ALREADY_EXISTS)
                {
                    // The break is checked before each attempt, so the loop stops on the first
                    // result that is not "already exists": success or a real error. After 999
                    // collisions retval stays ERROR_ALREADY_EXISTS.
                    for (var i = 1; i < 1000; i++)
                    {
                        if (retval != (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_ALREADY_EXISTS)
                        {
                            break;
                        }

                        newObjectName = newObjectDefaultName + " (" + i + ")";
                        newFSObjectPath = _objectBase.Path.TrimEnd('\\') + "\\" + newObjectName;
                        retval = Filesystem.CreateDirectoryWrapper(newFSObjectPath, noUndo);
                    }
                }

                if (retval == (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_SUCCESS)
                {
                    // The undo path is built from FullPath, while the path used for creating was
                    // built from Path.
                    newObjectPath = _objectBase.FullPath.TrimEnd('\\') + "\\" + newObjectName;
                }
                else if (retval != (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_ALREADY_EXISTS)
                {
                    var customErrorMessage = new System.ComponentModel.Win32Exception(retval).Message;
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.CreateFailed_2var, newFSObjectPath, customErrorMessage));
                }
            }
            else if (_objectBase.ObjectType == ObjectTypes.Registry)
            {
                newObjectName = Strings.Name_NewKey;
                newObjectDefaultName = newObjectName;
                // Assigned a starting value only because the parameter is passed by ref;
                // CreateSubkey overwrites it.
                var regResult = HKRegistryKey.RegResult.OpenedExistingKey;
                retval = ((RegistryObject)_objectBase).Key.CreateSubkey(newObjectName, ref regResult);

                // For the registry, a taken name is not an error: CreateSubkey succeeds and opens
                // the existing key. So collisions show up as OpenedExistingKey, not as a nonzero
                // code.
                if (retval == (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_SUCCESS && regResult == HKRegistryKey.RegResult.OpenedExistingKey)
                {
                    for (var i = 1; i < 1000; i++)
                    {
                        if (retval != (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_SUCCESS || regResult != HKRegistryKey.RegResult.OpenedExistingKey)
                        {
                            break;
                        }

                        newObjectName = newObjectDefaultName + " (" + i + ")";
                        retval = ((RegistryObject)_objectBase).Key.CreateSubkey(newObjectName, ref regResult);
                    }
                }

                if (retval == (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_SUCCESS)
                {
                    // Even after 999 tries the last name opened an existing key. Turn that into a
                    // failure so no undo is recorded for a key that was not created.
                    if (regResult == HKRegistryKey.RegResult.OpenedExistingKey)
                    {
                        retval = (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_ALREADY_EXISTS;
                    }
                    else
                    {
                        newObjectPath = _objectBase.FullPath.TrimEnd('\\') + "\\" + newObjectName;
                    }
                }
            }
            else
            {
                throw new InvalidOperationException("CreateSubcontainer: invalid object type: " + _objectBase.ObjectType);
            }

            if (retval == (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_SUCCESS)
            {
                var actionParams = new List<string>();
                actionParams.Add(newObjectPath);
                // The name passed for display is the one actually used, for example "New Folder
                // (2)".
                App.AddUndoItem(new UndoItem(UndoAction.Create, actionParams, null, Strings.MainWindow_Undo_Create, new string[] { newObjectName }));

                // Expands or reloads this node so the new child appears, then selects it and
                // starts inline renaming.
                ExpandAndSelectChild(newObjectName);
                return true;
            }

            App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Strings.MainWindow_Error_DisplayTextVerbCreate + Strings.MainWindow_Error_DisplayTextMain));
            return false;
        }

        /// <summary>
        /// Gets the type of icon to display next to the object in the UI
        /// </summary>
        /// <value>The type of the icon.</value>
        public IconTypes IconType
        {
            get
            {
                return _objectBase.IconType;
            }
        }

        /// <summary>
        /// Gets the type of the object.
        /// </summary>
        /// <value>The type of the object.</value>
        public ObjectTypes ObjectType
        {
            get
            {
                return _objectBase.ObjectType;
            }
        }

        /// <summary>
        /// Gets this object's parent object view model instance
        /// </summary>
        /// <value>A view model object.</value>
        public ObjectBaseViewModel Parent
        {
            get
            {
                return _parent;
            }
        }

        /// <summary>
        /// Gets the name of the remote computer.
        /// </summary>
        /// <value>The name of the remote computer.</value>
        public string RemoteComputer
        {
            get
            {
                return _objectBase.RemoteComputer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the object is a container.
        /// </summary>
        /// <value><c>true</c> if this instance is container; otherwise, <c>false</c>.</value>
        public bool IsContainer
        {
            get
            {
                return _objectBase.IsContainer;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is access denied.
        /// </summary>
        /// <value><c>true</c> if this instance is access denied; otherwise, <c>false</c>.</value>
        public bool IsAccessDenied
        {
            get
            {
                return _objectBase.IsAccessDenied;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the object is unavailable.
        /// </summary>
        /// <value><c>true</c> if this instance is unavailable; otherwise, <c>false</c>.</value>
        public bool IsUnavailable
        {
            get
            {
                return _objectBase.IsUnavailable;
            }
        }

        /// <summary>
        /// Invoked when this object's IsUnavailable property changes
        /// </summary>
        private void IsUnavailableChanged()
        {
            OnPropertyChanged("IsUnavailable");
        }

        /// <summary>
        /// Gets a value indicating whether this instance has a dummy child.
        /// </summary>
        /// <value><c>true</c> if this instance has a dummy child; otherwise, <c>false</c>.</value>
        public bool HasDummyChild { get; set; }

        /// <summary>
        /// Gets or sets a value indicating to the garbage collector that this object can be collected.
        /// </summary>
        /// <value><c>true</c> if [to be garbage collected]; otherwise, <c>false</c>.</value>
        public bool ToBeGarbageCollected { get; set; }

        /// <summary>
        /// Gets the check for children status.
        /// </summary>
        /// <value>The check for children.</value>
        public CheckForChildrenStates CheckForChildren { get; private set; }

        /// <summary>
        /// Gets the amount of loaded children.
        /// </summary>
        /// <value>The loaded child count.</value>
        public int LoadedChildCount { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this object's children are done being loaded.
        /// </summary>
        /// <value><c>true</c> if [load children finished]; otherwise, <c>false</c>.</value>
        public bool LoadChildrenFinished { get; private set; }

        /// <summary>
        /// Gets the name used to quickly navigate the tree view when typing.
        /// </summary>
        /// <value>The name of the keyboard navigation.</value>
        public string KeyboardNavigationName
        {
            get
            {
                return Name;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node instance is expanded in the UI.
        /// </summary>
        /// <value><c>true</c> if this instance is expanded; otherwise, <c>false</c>.</value>
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }

            set
            {
                if (value == _isExpanded)
                {
                    return;
                }

                // Leaves have nothing to expand, so the request is dropped without raising a
                // change.
                if (!IsContainer)
                {
                    return;
                }

                if (value)
                {
                    // A root node for a machine not yet reached successfully first needs
                    // privileges enabled. If that fails the node stays collapsed and no property
                    // change is raised.
                    if ((_parent == null) && (_systemExplorerVM != null) && _systemExplorerVM.NodesNotSuccessfullyAccessedYet.Contains(RemoteComputer))
                    {
                        if (Models.SystemExplorer.EnablePrivileges(RemoteComputer))
                        {
                            _systemExplorerVM.NodesNotSuccessfullyAccessedYet.Remove(RemoteComputer);
                        }
                        else
                        {
                            return;
                        }
                    }

                    LoadChildren();
                }
                else
                {
                    // Collapsing discards the loaded children and puts back the dummy, so the next
                    // expand reloads fresh data.
                    DeleteChildren();
                }

                // The field is set only after LoadChildren returns, so during loading IsExpanded
                // still reads false.
                _isExpanded = value;

                if (_dispatcher.CheckAccess())
                {
                    OnPropertyChanged("IsExpanded");
                }
                else
                {
                    _dispatcher.Invoke(new Action(
                        delegate
                        {
                            OnPropertyChanged("IsExpanded");
                        }));
                }

                // Expand all the way to the root node. Credit: http://stackoverflow.com/questions/4765449/expandtoitem-method-for-a-compondtreeview
                if (_isExpanded && (_parent != null))
                {
                    _parent.IsExpanded = true;
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is selected.
        /// </summary>
        /// <value><c>true</c> if this instance is selected; otherwise, <c>false</c>.</value>
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                if (value == _isSelected)
                {
                    return;
                }

                _isSelected = value;

                if (_dispatcher.CheckAccess())
                {
                    OnPropertyChanged("IsSelected");
                    // Context menu availability is bound next to selection, so it is refreshed
                    // here too.
                    OnPropertyChanged("ContextMenuEnabled");
                }
                else
                {
                    _dispatcher.Invoke(new Action(
                        delegate
                        {
                            OnPropertyChanged("IsSelected");
                            OnPropertyChanged("ContextMenuEnabled");
                        }));
                }

                // Only selecting a node notifies; deselecting is silent. Otherwise each selection
                // change would send two messages.
                if (value)
                {
                    NotifySelectionChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this node instance is focused.
        /// </summary>
        /// <value><c>true</c> if this instance is focused; otherwise, <c>false</c>.</value>
        public bool IsFocused
        {
            get
            {
                return _isFocused;
            }

            set
            {
                if (_isFocused == value)
                {
                    return;
                }

                _isFocused = value;
                OnPropertyChanged("IsFocused");
            }
        }

        /// <summary>
        /// Notifies the rest of the app (namely the ACL pane) that the user selected another item
        /// </summary>
        private void NotifySelectionChanged()
        {
            // The parent is sent as a flat snapshot with no grandparent (null), so the message
            // does not hold the live tree.
            SystemExplorerObject parent = null;
            if (_parent != null)
            {
                parent = new SystemExplorerObject(_parent.ObjectType, _parent._objectBase.FullPath, _parent.TreePath, _parent.Name, _parent._objectBase is VirtualObject, _parent.IsUnavailable, _parent.IsAccessDenied, _parent.IsContainer, null);
            }

            // Values are captured on the calling thread before the message is sent from a worker
            // thread.
            var seo = new SystemExplorerObject(ObjectType, _objectBase.FullPath, TreePath, Name, _objectBase is VirtualObject, IsUnavailable, IsAccessDenied, IsContainer, parent);

            ThreadFactory.Instance.Start(delegate
            {
                // Notify subscribers (including the ACL pane)...
                App.Messenger.NotifyColleagues(MessageIds.SystemExplorer_SelectedItemChanged, seo);
            });
        }

        /// <summary>
        /// Gets the path in a Windows Explorer-like "C:\dir1\dir2\..." format 
        /// </summary>
        /// <value>The tree path.</value>
        public string TreePath
        {
            get
            {
                // Built from node names, not from _objectBase.Path. For example, "C:" then "dir1"
                // then "dir2" gives "C:\dir1\dir2".
                var retval = Name;

                for (var node = Parent; node != null; node = node.Parent)
                {
                    retval = node.Name + "\\" + retval;
                }

                return retval;
            }
        }

        /// <summary>
        /// Loads this object's children, if any
        /// </summary>
        protected void LoadChildren()
        {
            if (!_initializationFinished)
            {
                WPF.NonUIBlockingWaitForEvent(_initializationFinishedEvent, _dispatcher);
            }

            // Already loaded children are kept; a second expand does nothing. DeleteChildren
            // resets the count to 0 to allow loading again.
            if (LoadedChildCount > 0)
            {
                return;
            }

            LoadedChildCount = 0;

            using (new ShowWaitCursor())
            {
                // Enumerating _objectBase.Children is done on the calling thread. Each child's
                // view model is then added on the UI thread, one Invoke per item.
                foreach (var child in _objectBase.Children)
                {
                    Action addObject2UI = delegate
                    {
                        _childrenRWLock.EnterWriteLock();
                        try
                        {
                            // The first real child replaces the placeholder, so the dummy never
                            // appears next to real entries.
                            if (HasDummyChild)
                            {
                                _children.Remove(_dummyChild);
                                HasDummyChild = false;
                            }

                            // The child constructor is run while the write lock is held, and its
                            // own Invoke runs directly because this is already the UI thread.
                            _children.Add(new ObjectBaseViewModel(_dispatcher, child, this, _systemExplorerVM));
                        }
                        finally
                        {
                            _childrenRWLock.ExitWriteLock();
                        }

                        // Counted outside the lock, but always on the dispatcher thread, since the
                        // whole delegate runs there.
                        LoadedChildCount++;
                    };

                    if (_dispatcher.CheckAccess())
                    {
                        addObject2UI();
                    }
                    else
                    {
                        _dispatcher.Invoke(addObject2UI);
                    }
                }
            }

            // This marks the node as loaded, so later ReLoadChildren and DeleteChildren calls take
            // effect. Before this they return at once.
            LoadChildrenFinished = true;
            CheckForChildren = CheckForChildrenStates.Finished;
        }

        /// <summary>
        /// Expands this node and selects then names child node
        /// </summary>
        /// <param name="childNameToSelect">Name of the child node</param>
        public void ExpandAndSelectChild(string childNameToSelect)
        {
            if (!_initializationFinished)
            {
                WPF.NonUIBlockingWaitForEvent(_initializationFinishedEvent, _dispatcher);
            }

            if (!IsExpanded)
            {
                IsExpanded = true;
            }
            else
            {
                // An already expanded node would not load again through IsExpanded, so it is
                // reloaded to pick up the newly created child.
                ReLoadChildren();
            }

            Action selectIt = delegate
            {
                using (new ShowWaitCursor())
                {
                    // A write lock around enumerating Children. Setting IsSelected and
                    // IsEditingName on a child does not touch this node's collection.
                    _childrenRWLock.EnterWriteLock();
                    try
                    {
                        foreach (var curChild in Children)
                        {
                            var ovm = (ObjectBaseViewModel)curChild;
                            if (ovm.Name != childNameToSelect)
                            {
                                continue;
                            }

                            ovm.IsSelected = true;
                            ovm.IsFocused = true;
                            // Lets the tree view create and focus the item's container before edit
                            // mode starts, so the edit box can appear on it.
                            WPF.DoEvents();
                            ovm.IsEditingName = true;
                            break;
                        }
                    }
                    finally
                    {
                        _childrenRWLock.ExitWriteLock();
                    }
                }
            };

            if (_dispatcher.CheckAccess())
            {
                selectIt();
            }
            else
            {
                _dispatcher.Invoke(selectIt);
            }
        }

        /// <summary>
        /// Reloads the children of this instance.
        /// </summary>
        public void ReLoadChildren()
        {
            if (!_initializationFinished)
            {
                WPF.NonUIBlockingWaitForEvent(_initializationFinishedEvent, _dispatcher);
            }

            // Nothing to compare against before the first load. Nodes that were never expanded
            // load fresh on demand.
            if (!LoadChildrenFinished)
            {
                return;
            }

            using (new ShowWaitCursor())
            {
                // Clears the model's cached children so the next Children access reads the current
                // state from the system.
                _objectBase.DeleteChildren();

                var newChildren = new List<ObjectBase>();
                _objectBase.Children.ForEach(delegate(ObjectBase p)
                {
                    newChildren.Add(p);
                });

                // Compares by name: existing view models with a match are kept, which preserves
                // their expansion and selection. Only icon changes are copied over. Unmatched old
                // entries are removed and unmatched new ones are added.
                var currentChildren2BRemoved = new List<ObjectBaseViewModel>();

                _childrenRWLock.EnterUpgradeableReadLock();
                try
                {
                    foreach (ObjectBaseViewModel curChild in _children)
                    {
                        var found = false;

                        foreach (var newChild in newChildren)
                        {
                            if (curChild.Name == newChild.Name)
                            {
                                // Removing inside the inner foreach is safe only because of the
                                // break right after it, on every path.
                                newChildren.Remove(newChild);
                                found = true;

                                if (curChild.IconType == newChild.IconType)
                                {
                                    break;
                                }

                                // Same name but a different icon, for example when a file was
                                // replaced by a folder of the same name. The existing view model
                                // is updated in place.
                                curChild._objectBase.IconType = newChild.IconType;

                                if (_dispatcher.CheckAccess())
                                {
                                    curChild.OnPropertyChanged("IconType");
                                }
                                else
                                {
                                    _dispatcher.Invoke(new Action(delegate
                                    {
                                        curChild.OnPropertyChanged("IconType");
                                    }));
                                }

                                break;
                            }
                        }

                        if (!found)
                        {
                            // The shared dummy has a name that no real child has, so it also ends
                            // up here and is removed.
                            currentChildren2BRemoved.Add(curChild);
                        }
                    }
                }
                finally
                {
                    _childrenRWLock.ExitUpgradeableReadLock();
                }

                // Changes to the collection are batched into one UI-thread Invoke, and only if
                // something changed.
                if (currentChildren2BRemoved.Count > 0 || newChildren.Count > 0)
                {
                    Action updateUI = delegate
                    {
                        _childrenRWLock.EnterWriteLock();
                        try
                        {
                            foreach (var newChild in newChildren)
                            {
                                _children.Add(new ObjectBaseViewModel(_dispatcher, newChild, this, _systemExplorerVM));
                            }

                            foreach (var childViewModel in currentChildren2BRemoved)
                            {
                                // Marked before removal, so undo messages the removed subtree
                                // still receives are ignored.
                                childViewModel.MarkSubtreeAsGarbageCollectable();
                                _children.Remove(childViewModel);
                            }
                        }
                        finally
                        {
                            _childrenRWLock.ExitWriteLock();
                        }
                    };

                    if (_dispatcher.CheckAccess())
                    {
                        updateUI();
                    }
                    else
                    {
                        _dispatcher.Invoke(updateUI);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the subtree rooted in this object for GC
        /// </summary>
        private void MarkSubtreeAsGarbageCollectable()
        {
            ToBeGarbageCollected = true;

            // Leaves and the dummy return null from Children.
            if (Children == null)
            {
                return;
            }

            foreach (ObjectBaseViewModel child in Children)
            {
                child.MarkSubtreeAsGarbageCollectable();
            }
        }

        /// <summary>
        /// Housekeeping after a rename operation
        /// </summary>
        /// <param name="newPath">The new path.</param>
        private void RenameSubtree(string newPath)
        {
            // The trimmed result is discarded, so newPath keeps any trailing backslash.
            newPath.TrimEnd('\\');
            _objectBase.Path = newPath;

            if (Children == null)
            {
                return;
            }

            // Children is read rather than _children, so the getter may start a background check
            // on children not loaded yet. Only the node view models already in the view are
            // re-pathed.
            foreach (ObjectBaseViewModel child in Children)
            {
                // The dummy child can show up in this enumeration. It then gets a path and
                // recurses; its Children returns null, which ends the recursion.
                child.RenameSubtree(newPath + "\\" + child.Name);
            }
        }

        /// <summary>
        /// Deletes the children of this instance.
        /// </summary>
        public void DeleteChildren()
        {
            if (!_initializationFinished)
            {
                WPF.NonUIBlockingWaitForEvent(_initializationFinishedEvent, _dispatcher);
            }

            if (!LoadChildrenFinished)
            {
                return;
            }

            using (new ShowWaitCursor())
            {
                Action clearChildrenUI = delegate
                {
                    _childrenRWLock.EnterWriteLock();
                    try
                    {
                        var readdDummy = false;
                        // The dummy is only put back if the node had shown something. A node known
                        // to be empty stays without an expander.
                        if (_children.Count > 0)
                        {
                            readdDummy = true;
                        }

                        // As in ReLoadChildren: removed nodes ignore undo messages; a live node of
                        // the same path handles them.
                        foreach (var child in _children) child.MarkSubtreeAsGarbageCollectable();
                        _children.Clear();
                        // Resetting the count lets the next LoadChildren run again.
                        LoadedChildCount = 0;
                        _objectBase.DeleteChildren();

                        if (readdDummy)
                        {
                            _children.Add(_dummyChild);
                            HasDummyChild = true;
                        }
                    }
                    finally
                    {
                        _childrenRWLock.ExitWriteLock();
                    }
                };

                if (_dispatcher.CheckAccess())
                {
                    clearChildrenUI();
                }
                else
                {
                    _dispatcher.Invoke(clearChildrenUI);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the context menu is enabled
        /// </summary>
        /// <value><c>true</c> if context menu is enabled; otherwise, <c>false</c>.</value>
        public bool ContextMenuEnabled
        {
            get
            {
                // The menu is off for nodes that cannot be changed: denied, unavailable, virtual,
                // or of a type the rename, delete and create code does not handle.
                if (IsAccessDenied || IsUnavailable)
                {
                    return false;
                }

                if (_objectBase.IsVirtual)
                {
                    return false;
                }

                if ((_objectBase.ObjectType != ObjectTypes.Filesystem) && (_objectBase.ObjectType != ObjectTypes.Registry))
                {
                    return false;
                }

                if (!ContextMenuCreateSubcontainerEnabled && !ContextMenuRenameEnabled)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the "Rename" context menu item is enabled
        /// </summary>
        /// <value><c>true</c> if context menu rename is enabled; otherwise, <c>false</c>.</value>
        public bool ContextMenuRenameEnabled
        {
            get
            {
                if (_objectBase.IsRootObject)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the "Delete" context menu item is enabled
        /// </summary>
        /// <value><c>true</c> if context menu delete is enabled; otherwise, <c>false</c>.</value>
        public bool ContextMenuDeleteEnabled
        {
            get
            {
                if (_objectBase.IsRootObject)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the "Create subcontainer" context menu item is enabled
        /// </summary>
        /// <value><c>true</c> if context menu create subcontainer is enabled; otherwise, <c>false</c>.</value>
        public bool ContextMenuCreateSubcontainerEnabled
        {
            get
            {
                return _objectBase.IsContainer;
            }
        }

        /// <summary>
        /// Comparer implementation used to sort the children of this instance.
        /// </summary>
        private class SortAscendingHelper : System.Collections.IComparer
        {
            /// <summary>
            /// Containers sort before non-containers; within each group, names sort with the
            /// current culture's string comparison.
            /// </summary>
            public int Compare(object x, object y)
            {
                ObjectBaseViewModel X = x as ObjectBaseViewModel;
                ObjectBaseViewModel Y = y as ObjectBaseViewModel;

                if (X == null && Y == null)
                {
                    throw new ArgumentException("Both arguments to Compare cannot be null!");
                }

                // A non-view-model entry sorts after containers. Against a non-container,
                // Y.IsContainer is evaluated on a null X further down and throws.
                if (X == null && Y.IsContainer)
                {
                    return 1;
                }

                if (Y == null && X.IsContainer)
                {
                    return -1;
                }

                // Sort folders before files
                if (X.IsContainer && !Y.IsContainer)
                {
                    return -1;
                }

                if (!X.IsContainer && Y.IsContainer)
                {
                    return 1;
                }

                // Sort alphabetically
                return string.Compare(X.Name, Y.Name);
            }
        }

        /// <summary>
        /// The symbolic states of the implementation of the ILoadChildrenStatus interface
        /// </summary>
        public enum CheckForChildrenStates
        {
            Undefined,
            NotStarted,
            Started,
            Finished,
            Error
        }
    }
}
