/*
 * Shows and edits the security descriptor of the selected explorer object through one SD model and
 * two ACLEditorViewModel children, one for the DACL and one for the SACL, of which one is
 * displayed at a time. UpdateSelectedObject drops duplicate selections using a shared list of tree
 * paths. The SelectedObject setter then clears the editors, sets column visibility, builds a new
 * SD and loads the displayed ACL. Edits set SDComponents flags on the SD, which enable Save. Save,
 * undo restore and recursive resets go through the SD, and the children report changes back
 * through IObserver.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Services.ModalWindow;
using SetACL_Studio.ViewModels;
using HelpUtils = SetACL_Studio.Helpers.Utils;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using Strings = SetACL_Studio.Resources.Strings;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    /// <summary>
    /// Observes both ACL view models and each SD it creates; OnNext turns their notifications into
    /// property-change events for the view.
    /// </summary>
    public class SDEditorViewModel : ViewModelBase, IObserver<ObservableItem>
    {
        /// <summary>
        /// Model for the current selection; null until the first object is selected, which is why
        /// most public methods return early when it is null.
        /// </summary>
        private SD _sd;
        private ACLEditorViewModel _daclVM;
        private ACLEditorViewModel _saclVM;
        /// <summary>
        /// Which of the two ACLs the UI shows. The constructor restores it from storage, with DACL
        /// as the default, and SwitchPermissionsAuditingCommand toggles it.
        /// </summary>
        private ACLType _aclTypeDisplayed;
        private LevelOfDetail _levelOfDetail;
        /// <summary>
        /// UI thread dispatcher; the SelectedObject setter uses it to clear the editors on that
        /// thread when it is called from another thread.
        /// </summary>
        readonly Dispatcher _dispatcher;

        private bool _isContainer;
        private SystemExplorerObject _selectedObject;
        /// <summary>
        /// Owner names offered for autocompletion; StoreSD appends the owner of each saved SD if it
        /// is not yet present, then persists the list.
        /// </summary>
        private readonly ObservableCollection<string> _ownerAutocompleteCache;
        
        //Keep track of the objects currently being loaded to resolve concurrency issues
        static List<string> _concurrentObjects = new List<string>();

        /// <summary>
        /// Backing field. The constructor sets it from App.Config directly, so that initial value
        /// neither rebuilds the ACE lists nor is stored.
        /// </summary>
        private bool _hideInherited;
        public bool HideInherited
        {
            get
            {
                return _hideInherited;
            }
            // Set only through the HideInherited_ChangedInUI message. A change rebuilds the ACE
            // view models of both ACLs, not just the displayed one, when an object is selected. It
            // is persisted whether or not an object is selected.
            private set 
            {
                // Returning on an unchanged value skips both the rebuild and the store.
                if (_hideInherited == value)
                {
                    return;
                }
                
                _hideInherited = value;
                
                if (_selectedObject != null)
                {
                    _daclVM.BuildViewModelFromModel_ACEs();
                    _saclVM.BuildViewModelFromModel_ACEs();
                }
                
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditor_HideInherited, _hideInherited);
            }
        }

        #region initialization

        /// <summary>
        /// Throws on a null dispatcher. The ACL view models are created and subscribed before the
        /// messenger handlers are registered, because those handlers use them.
        /// </summary>
        public SDEditorViewModel(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            //Reset is later performed by LoadSD
            _daclVM = new ACLEditorViewModel(dispatcher, this, ACLType.DACL);
            _saclVM = new ACLEditorViewModel(dispatcher, this, ACLType.SACL);

            _daclVM.Subscribe(this);
            _saclVM.Subscribe(this);
            
            // Selection and undo messages drive loading and restoring; the two UI-setting messages
            // go through the update handlers further down.
            App.Messenger.Register<SystemExplorerObject>(MessageIds.SystemExplorer_SelectedItemChanged, UpdateSelectedObject);
            App.Messenger.Register<UndoItem>(MessageIds.DoUndo_SD, RestoreSD);

            App.Messenger.Register<LevelOfDetail>(MessageIds.LevelOfDetail_ChangedInUI, LevelOfDetail_UpdateModel);
            App.Messenger.Register<bool>(MessageIds.HideInherited_ChangedInUI, HideInherited_UpdateModel);

            _dispatcher = dispatcher;
            // Starting values come from App.Config; the stored level of detail and hide-inherited
            // values are written by the handlers but not read here.
            _levelOfDetail = App.Config.LevelOfDetail;
            _hideInherited = App.Config.HideInherited;

            // Falls back to an empty list when retrieval reports failure.
            bool successfullyRetrieved = SerializableDataContainer.Instance.RetrieveData<ObservableCollection<string>>(SerializationKeys.ACLEditorViewModel_ownerAutocompleteCache, out _ownerAutocompleteCache, true);
            if (!successfullyRetrieved)
            {
                _ownerAutocompleteCache = new ObservableCollection<string>();
            }

            // Likewise defaults to showing the DACL when no ACL type could be retrieved.
            successfullyRetrieved = SerializableDataContainer.Instance.RetrieveData<ACLType>(SerializationKeys.ACLEditorViewModel_ACLType, out _aclTypeDisplayed, true);
            if (!successfullyRetrieved)
            {
                _aclTypeDisplayed = ACLType.DACL;
            }
        }

        /// <summary>
        /// Entry point for the selection-changed message. The tree path is checked and added under
        /// the lock on the static list, and the lock is released before the load in the
        /// SelectedObject setter. That setter removes the path again in its finally block. Example:
        /// two events arrive for one path; the first adds it and the second finds it and returns.
        /// Once the first load ends the path is gone, so a later click is handled again.
        /// </summary>
        public void UpdateSelectedObject(SystemExplorerObject selectedObject)
        {
            bool lockTaken = false;

            try
            {
                // The ref overload sets lockTaken only once the lock is held, so the finally block
                // exits only a lock that was actually entered.
                Monitor.Enter(_concurrentObjects, ref lockTaken);

                if (_concurrentObjects.Contains(selectedObject.TreePath))
                {
                    //The object is already being handled
                    //This happens as the same selected item changed event is dispatched
                    //several times with the exact same sender and parameters
                    //AFAICS this is a bug in the WPF binding system
                    //However, this issue is not limited to the SetACL project
                    //ANYHOW: we just ignore all consecutive occurrences of the same item
                    //until the first is handled
                    return;
                }
                
                _concurrentObjects.Add(selectedObject.TreePath);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(_concurrentObjects);
                }
            }

            SelectedObject = selectedObject;
        }
        #endregion


        #region UIproperties

        public SD SD
        {
            get
            {
                return _sd;
            }
        }
        
        #region LevelOfDetail

        //This changes the level of detail and recalculates the ACE sets
        private void LevelOfDetail_UpdateModel(LevelOfDetail levelOfDetail)
        {
            // Stores the new level in the field and on the current SD, if there is one.
            _levelOfDetail = levelOfDetail;
            if (_sd != null)
            {
                _sd.LevelOfDetail = _levelOfDetail;
            }
            // The redisplay happens only when an object is selected; with none, only the field,
            // the SD and the stored setting change.
            if (_selectedObject != null)
            {
                //Display the ACEs according to the new level of detail
                _sd.DisplayACLsfromRawACLs();
                
                //"DisplayACLsfromRawACLs()" does not retain Protection state, but retains it in the backup
                //So we need to copy the Original value to the new ACL's
                _sd.GetACL(ACLType.DACL).IsProtected = _sd.GetACL(ACLType.DACL).OriginalProtectionState;
                _sd.GetACL(ACLType.SACL).IsProtected = _sd.GetACL(ACLType.SACL).OriginalProtectionState;
                
                // Both view models are rebuilt because both ACLs were redisplayed, but only the
                // displayed one is told that IsNotProtected may have changed.
                _daclVM.BuildViewModelFromModel_ACEs();
                _saclVM.BuildViewModelFromModel_ACEs();
                
                GetACLVM(_aclTypeDisplayed).OnPropertyChanged("IsNotProtected");
            }

            //Save the new LOD, FireAndForget
            SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditorViewModel_LevelOfDetail, _levelOfDetail);
        }
        
        /// <summary>
        /// Read-only to bindings; it changes only through the LevelOfDetail_ChangedInUI message,
        /// and each new SD is created with it.
        /// </summary>
        public LevelOfDetail LevelOfDetail
        {
            get
            {
                return _levelOfDetail;
            }
        }
        #endregion
        
        
        /// <summary>
        /// Set only by UpdateSelectedObject.
        /// </summary>
        public SystemExplorerObject SelectedObject
        {
            get
            {
                return _selectedObject;
            }
            // Entered with the tree path already registered in the static list. The outer finally
            // removes it whether the load succeeds, fails or throws.
            private set
            {
                try
                {
                    if (value == null)
                    {
                        throw new ArgumentNullException("value");
                    }
                    // The comparison is by reference, because SystemExplorerObject defines no
                    // equality of its own. The same instance is ignored, while a new instance with
                    // the same path is loaded again.
                    if (_selectedObject == value)
                    {
                        //Do not allow selection of the same element twice
                        //Done to reduce the user's effort.
                        //Eg. if he selects an element, changes the AuditToggle, selects another element and then selects
                        //the element selected in the beginning again, all states are reverted to the originally loaded values
                        return;
                    }

                    // Runs against the previous SD before _sd is replaced below: its
                    // changed-component flags are cleared and both editors' ACE lists are emptied.
                    // Invoke is synchronous, so this finishes before the new model is built.
                    Action action = () =>
                        {
                            ResetChangedSDComponents();
                            _daclVM.ClearACEs();
                            _saclVM.ClearACEs();
                        };
                    if (_dispatcher.CheckAccess())
                    {
                        action();
                    }
                    else
                    {
                        _dispatcher.Invoke(action);
                    }
                    
                    
                    _selectedObject = value;

                    IsContainer = _selectedObject.IsContainer;
                    // Protection is shown only for non-virtual file system, registry and WMI
                    // objects, and AppliesTo only when such an object is also a container.
                    // Example: a registry key gets both, a registry value gets protection but no
                    // AppliesTo, and any other object type gets neither.
                    if ((_selectedObject.ObjectType == ExplorerTreeView.Models.ObjectTypes.Filesystem)
                        || (_selectedObject.ObjectType == ExplorerTreeView.Models.ObjectTypes.Registry)
                        || (_selectedObject.ObjectType == ExplorerTreeView.Models.ObjectTypes.WMI))
                    {
                        if (!_selectedObject.IsVirtual)
                        {
                            //SD can contain Protection flag except for virtual regkeys etc
                            ACLProtectionVisibility(true);

                            if (_selectedObject.IsContainer)
                            {
                                AppliesToColumnVisibility(true);
                            }
                            else
                            {
                                //For non-container objects (e.g. files, registry values) "AppliesTo" is meaningless
                                AppliesToColumnVisibility(false);
                            }
                        }
                        else
                        {
                            ACLProtectionVisibility(false);
                            AppliesToColumnVisibility(false);
                        }
                    }
                    else
                    {
                        ACLProtectionVisibility(false);
                        AppliesToColumnVisibility(false);
                    }

                    //Set virtual child elements of virtual parent object to invisible
                    if ((_selectedObject.ParentObject != null) 
                        && (_selectedObject.ParentObject.IsVirtual) 
                        && (!_selectedObject.IsVirtual))
                    {
                        // Overrides the rule above: a real object under a virtual parent loses the
                        // protection setting but keeps its AppliesTo setting. Example: a registry
                        // value under a virtual key ends up with both hidden.
                        ACLProtectionVisibility(false);
                    }

                    //Create Model
                    _sd = new SD(_selectedObject, LevelOfDetail);
                    // Subscribing lets the SD report owner and protection notifications through
                    // OnNext.
                    _sd.Subscribe(this);
                    // Empty until the read below sets it, so a failed read shows no stale owner.
                    OnPropertyChanged("Owner");

                    //Access ACE List
                    ACLEditorViewModel currentVM = GetACLVM(_aclTypeDisplayed);

                    // Only the displayed ACL is loaded here. enforceReset is true, as after save
                    // and undo restore, whereas switching the ACL type passes false.
                    bool loadAndPopulateSuccessful = currentVM.LoadDataAndPopulateViewModel(enforceReset: true);
                    // On failure the error display is not cleared, and the finally block still
                    // runs.
                    if (!loadAndPopulateSuccessful)
                    {
                        //==> Incomplete SDs loaded due to insufficient privileges could set a wrong owner and group
                        //==> don't allow changing any values
                        return;
                    }
                    
                    //If we made it till here, clear the SD error warning
                    App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, ""));
                }
                finally
                {
                    //At last, remove the object from the list of concurrently being loaded objects
                    bool lockTaken = false;
                    try
                    {
                        Monitor.Enter(_concurrentObjects, ref lockTaken);
                    
                        // UpdateSelectedObject should have added the path; a missing entry is only
                        // logged and not thrown.
                        if (_concurrentObjects.Contains(value.TreePath))
                        {
                            //SD has been loaded successfully
                            _concurrentObjects.Remove(value.TreePath);
                        }
                        else
                        {
                            //Object was not found in concurrent objects => bug
                            //Warn the developer (but not the user), try to carry on
                            App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, "Object not found in concurrent objects list"));
                        }
                    }
                    finally
                    {
                        if (lockTaken)
                        {
                            Monitor.Exit(_concurrentObjects);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same flag to both editors, so switching the displayed ACL keeps the columns
        /// consistent.
        /// </summary>
        private void ACLProtectionVisibility(bool visibility)
        {
            _daclVM.ACLProtectionVisible = visibility;
            _saclVM.ACLProtectionVisible = visibility;
        }

        private void AppliesToColumnVisibility(bool visibility)
        {
            _daclVM.AppliesToColumnVisible = visibility;
            _saclVM.AppliesToColumnVisible = visibility;
        }
        

        /// <summary>
        /// Bound to the owner text box; returns the empty string when no SD is loaded. A typed name
        /// is applied with an empty SID, and the change is recorded only if the name actually
        /// differs.
        /// </summary>
        public string Owner
        {
            get
            {
                if (_sd == null)
                {
                    return "";
                }
                return _sd.OwnerName;
            }
            set
            {
                if (OwnerSetInternal(new Trustee(value, "")))
                {
                    AddChangedSDComponent(SDComponents.Owner);
                }
            }
        }


        /// <summary>
        /// Returns true only when the owner changed. With no SD it returns false before the null
        /// check, so a null owner throws only once an SD exists.
        /// </summary>
        public bool OwnerSetInternal(Trustee owner)
        {
            if (_sd == null)
            {
                return false;
            }
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }
            
            const bool caseInsensitiveMatch = true;
            // The match is case-insensitive, so typing "administrators" over "Administrators"
            // counts as no change and leaves the SID as it was.
            if (String.Compare(_sd.OwnerName, owner.Name, caseInsensitiveMatch) == 0)
            {
                //No changes
                return false;
            }
            
            //Update values in the model
            _sd.OwnerName = owner.Name;
            // The SID is overwritten too: it is empty when the name was typed and filled in when
            // it came from the picker.
            _sd.OwnerSID = owner.SID;
            OnPropertyChanged("Owner");

            return true;
        }

        
        /// <summary>
        /// DACL maps to the permissions heading and SACL to the auditing heading; any other value
        /// throws.
        /// </summary>
        public string HeadingPermissionsAuditing
        {
            get
            {
                if (_aclTypeDisplayed == ACLType.DACL)
                {
                    return Resources.Strings.ACLEditor_Heading_DACL;
                }
                if (_aclTypeDisplayed == ACLType.SACL)
                {
                    return Resources.Strings.ACLEditor_Heading_SACL;
                }
                throw new ArgumentOutOfRangeException("HeadingPermissionsAuditing: " + _aclTypeDisplayed);
            }
        }

        /// <summary>
        /// Labels the switch with the ACL that is not currently shown.
        /// </summary>
        public string HeadingPermissionsAuditingSwitch
        {
            get
            {
                if (_aclTypeDisplayed == ACLType.DACL)
                {
                    return Resources.Strings.ACLEditor_Heading_ShowSACL;
                }
                if (_aclTypeDisplayed == ACLType.SACL)
                {
                    return Resources.Strings.ACLEditor_Heading_ShowDACL;
                }
                throw new ArgumentOutOfRangeException("HeadingPermissionsAuditingSwitch: " + _aclTypeDisplayed);
            }
        }

        public ObservableCollection<string> OwnerAutocompleteCache
        {
            get
            {
                return _ownerAutocompleteCache;
            }
        }




        #endregion UIproperties


        #region SDOperations

        /// <summary>
        /// Builds a new command object on every read. It opens the user or group picker and returns
        /// on cancel. Otherwise it sets the name and SID and marks the owner as changed, even when
        /// OwnerSetInternal found the same name. Enabled only while SDChangeable is true.
        /// </summary>
        public ICommand SelectOwnerCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                        {
                            string name;
                            string sid;
                            bool success = ADObjectPicker.ObjectPickerHelper.UserOrGroupPicker(out name, out sid);
                            if (!success)
                            {
                                //User cancel
                                return;
                            }
                            
                            OwnerSetInternal(new Trustee(name, sid));
                            AddChangedSDComponent(SDComponents.Owner);
                        },
                    param => SDChangeable);
            }
        }

        /// <summary>
        /// Flags accumulate with bitwise OR: marking Owner and then DACL leaves both set until
        /// ResetChangedSDComponents. ACLEditor_SDChanged reports true whenever a component is
        /// added; nothing happens with no SD.
        /// </summary>
        public void AddChangedSDComponent(SDComponents component)
        {
            if (_sd == null)
            {
                return;
            }
            _sd.SDComponentsChanged |= component;
            App.Messenger.NotifyColleagues(MessageIds.ACLEditor_SDChanged, true);
        }

        /// <summary>
        /// Clears all flags, which disables Save, and reports false; nothing happens with no SD.
        /// </summary>
        public void ResetChangedSDComponents()
        {
            if (_sd == null)
            {
                return;
            }
            _sd.SDComponentsChanged = SDComponents.Empty;
            App.Messenger.NotifyColleagues(MessageIds.ACLEditor_SDChanged, false);
        }

        public ICommand SaveCommand
        {
            get
            {
                // Save is enabled only with an SD loaded, unrestricted licensing, at least one
                // changeable ACL and at least one changed component.
                return new RelayCommand(param => this.StoreSD(), param => SD == null ? false : (Licensing.UnrestrictedMode && SDChangeable) && (_sd.SDComponentsChanged != SDComponents.Empty));
            }
        }
        public ICommand ResetChildACLsCommand
        {
            get
            {
                // Unlike Save, resetting children needs no pending change.
                return new RelayCommand(param => this.ResetChildACLs(), param => (Licensing.UnrestrictedMode && SDChangeable));
            }
        }
        public ICommand ResetChildOwnersCommand
        {
            get
            {
                return new RelayCommand(param => this.SetOwnerRecursively(), param => (Licensing.UnrestrictedMode && SDChangeable));
            }
        }
        /// <summary>
        /// True if either ACL is changeable; ACL_Changed notifications through OnNext raise its
        /// change so bindings read it again.
        /// </summary>
        public bool SDChangeable
        {
            get
            {
                return _daclVM.ACLChangeable || _saclVM.ACLChangeable;
            }
        }
        
        /// <summary>
        /// Same mapping as GetACLVM, exposed for binding; SwitchPermissionsAuditingCommand raises
        /// its change so the view binds to the other editor.
        /// </summary>
        public ACLEditorViewModel ACLEditorVM
        {
            get
            {
                switch (_aclTypeDisplayed)
                {
                    case ACLType.DACL:
                        return _daclVM;

                    case ACLType.SACL:
                        return _saclVM;

                    default:
                        throw new ArgumentOutOfRangeException("SwitchPermissionsAuditingCommand: " + _aclTypeDisplayed);
                }
            }
        }
        public ICommand SwitchPermissionsAuditingCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                    {
                        // Toggles between the two ACL types; any other value throws before any
                        // property change or load.
                        switch (_aclTypeDisplayed)
                        {
                            case ACLType.DACL:
                                _aclTypeDisplayed = ACLType.SACL;
                                break;
                            
                            case ACLType.SACL:
                                _aclTypeDisplayed = ACLType.DACL;
                                break;
                                
                            default:
                                throw new ArgumentOutOfRangeException("SwitchPermissionsAuditingCommand: " + _aclTypeDisplayed);
                        }
                        
                        // All three notifications follow the toggle because each of those getters
                        // depends on _aclTypeDisplayed.
                        OnPropertyChanged("ACLEditorVM");
                        OnPropertyChanged("HeadingPermissionsAuditing");
                        OnPropertyChanged("HeadingPermissionsAuditingSwitch");
                        
                        ACLEditorViewModel currentVM = GetACLVM(_aclTypeDisplayed);
                        const bool enforceReset = false;
                        
                        // The newly shown editor is loaded with enforceReset false, and its result
                        // is not checked.
                        currentVM.LoadDataAndPopulateViewModel(enforceReset);

                        //Save the newly selected ACL Type to the serialized container file
                        SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditorViewModel_ACLType, _aclTypeDisplayed);
                    });
            }
        }

        /// <summary>
        /// Hidden once licensed; the license dialog raises its change again after storing a key.
        /// </summary>
        public bool ShowLicenseNotificationArea
        {
            get
            {
                return !Licensing.IsLicensed;
            }
        }

        /// <summary>
        /// Set from each newly selected object; raises a change only when the value differs.
        /// </summary>
        public bool IsContainer
        {
            get
            {
                return _isContainer;
            }
            set
            {
                if (value == _isContainer)
                {
                    return;
                }

                _isContainer = value;
                OnPropertyChanged("IsContainer");
            }
        }
        
        /// <summary>
        /// Only UndoAction.SD items are accepted; other kinds fail the debug assert and then
        /// throw in release builds.
        /// </summary>
        public void RestoreSD(UndoItem undoItem)
        {
            // With no SD loaded, undo requests are ignored before the action type is checked.
            if (_sd == null)
            {
                return;
            }
            
            Debug.Assert(undoItem.Action == UndoAction.SD);
            if (undoItem.Action != UndoAction.SD)
            {
                throw new InvalidOperationException("RestoreSD does not accept actions of type " + undoItem.Action);
            }
            
            //Use WaitCursor
            using (new ShowWaitCursor())
            {
                // Restores from the undo item's backup file; the wait cursor stays until the using
                // block ends, including the reload below.
                bool success = _sd.RestoreSD(undoItem.BackupFile) == ACLReturnCodes.Success;
                if (!success)
                {
                    // On failure the undo item is kept, so the restore can be tried again.
                    App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Resources.Strings.MainWindow_Error_DisplayTextVerbSave + Resources.Strings.MainWindow_Error_DisplayTextMain));
                    return;
                }

                // The undo item is removed only after success; then the error display is cleared
                // and the displayed ACL is reloaded with reset.
                App.RemoveUndoItem(undoItem);
                App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, ""));
                
                ACLEditorViewModel currentVM = GetACLVM(_aclTypeDisplayed);
                const bool enforceReset = true;
                
                if (!currentVM.LoadDataAndPopulateViewModel(enforceReset))
                {
                    //==> Incomplete SDs loaded due to insufficient privileges could set a wrong owner and group
                    //==> don't allow changing any values
                    return;
                }
            }
        }

        /// <summary>
        /// Clears any earlier error first, then resets the children of the displayed ACL type only.
        /// A failure shows the reset-ACLs error text, and nothing is reloaded either way.
        /// </summary>
        public void ResetChildACLs()
        {
            if (_sd == null)
            {
                return;
            }
            
            App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, ""));
            
            //Use WaitCursor
            using (new ShowWaitCursor())
            {
                bool success = _sd.ResetChildACLs(_aclTypeDisplayed) == ACLReturnCodes.Success;
                if (!success)
                {
                    App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Resources.Strings.MainWindow_Error_DisplayTextVerbResetACLs + Resources.Strings.MainWindow_Error_DisplayTextMain));
                }
            }
        }
        /// <summary>
        /// Follows the same pattern as ResetChildACLs but for the owner, and the current view is
        /// not reloaded afterwards.
        /// </summary>
        public void SetOwnerRecursively()
        {
            if (_sd == null)
            {
                return;
            }
            
            App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, ""));
            
            //Use WaitCursor
            using (new ShowWaitCursor())
            {
                bool success = _sd.SetOwnerRecursively() == ACLReturnCodes.Success;
                if (!success)
                {
                    App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Resources.Strings.MainWindow_Error_DisplayTextVerbResetOwner + Resources.Strings.MainWindow_Error_DisplayTextMain));
                }
            }
        }

        /// <summary>
        /// Empty when licensed; during the trial the days left fill the single placeholder;
        /// otherwise the unlicensed text is shown.
        /// </summary>
        public string LicenseNotificationText
        {
            get
            {
                if (Licensing.IsLicensed)
                {
                    return "";
                }
                if (Licensing.InTrialPeriod)
                {
                    return string.Format(Strings.MainWindow_Text_AppIsInTrialMode_1var, Licensing.TrialDaysLeft);
                }
                return Strings.MainWindow_Text_AppIsUnlicensed;
            }
        }

        public string ShopURL
        {
            get
            {//URI have to be fully qualified to be used in the Hyperlink.NavigateUri
                return Resources.Constants.ShopURL;
            }
        }

        public ICommand EnterLicenseKeyCommand
        {
            get
            {
                return new RelayCommand(
                    param =>
                        {
                            this.EnterLicenseKey();
                        });
            }
        }

        private void EnterLicenseKey()
        {
            // Returns silently when no modal window service is found.
            IModalWindowService service = GetService<IModalWindowService>();

            if (service == null)
            {
                return;
            }

            var licenseKeyViewModel = new EnterLicenseKeyViewModel(_dispatcher);


            service.Show(Strings.Dialog_EnterLicenseKey_Title,
                         licenseKeyViewModel,
                         true,
                         false,
                         (param) =>
                         {
                             // The key is stored only when the dialog was confirmed with a
                             // non-empty key; cancelling or empty input changes nothing.
                             if (licenseKeyViewModel.ClickedOK && !string.IsNullOrEmpty(licenseKeyViewModel.LicenseKey))
                             {
                                Licensing.StoreSerial(licenseKeyViewModel.LicenseKey);

                                // Refresh now
                                Licensing.ResetLicenseState();

                                // Raised after ResetLicenseState so the notification area reads
                                // the refreshed license state.
                                this.OnPropertyChanged("ShowLicenseNotificationArea");
                             }
                         });
        }

        //Stores the SD which was loaded into SDEditor.
        public void StoreSD()
        {
            // Does nothing when no SD is loaded.
            if (_sd == null)
            {
                return;
            }
            
            //It's up to the caller to escalate the privileges as needed

            ACLReturnCodes ret = ACLReturnCodes.Error;

            // Clears any previous error before the write is attempted.
            App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(false, ""));

            //Save the owner value for the autocomplete cache
            if (!_ownerAutocompleteCache.Contains(_sd.OwnerName))
            {
                // The owner name is cached and persisted before the write, so it is added even if
                // the store below fails.
                _ownerAutocompleteCache.Add(_sd.OwnerName);

                //Store in the serialized container file
                SerializableDataContainer.Instance.StoreData(SerializationKeys.ACLEditorViewModel_ownerAutocompleteCache, _ownerAutocompleteCache);
            }
            
            //Use WaitCursor
            using (new ShowWaitCursor())
            {
                ret = _sd.StoreSD();

                // On failure the changed flags stay set, so Save remains available for another
                // attempt.
                if (ret != ACLReturnCodes.Success)
                {
                    App.Messenger.NotifyColleagues(MessageIds.SetErrorDisplayVisibility, new ErrorDisplayInformation(true, Resources.Strings.MainWindow_Error_DisplayTextVerbSave + Resources.Strings.MainWindow_Error_DisplayTextMain));
                    return;
                }

                //The changed SD was saved successfully
                ResetChangedSDComponents();

                // After a successful write the flags are cleared and the displayed ACL is reloaded
                // with reset, so the view is rebuilt from the object just written.
                ACLEditorViewModel currentVM = GetACLVM(_aclTypeDisplayed);
                const bool enforceReset = true;
                
                if (!currentVM.LoadDataAndPopulateViewModel(enforceReset))
                {
                    //==> Incomplete SDs loaded due to insufficient privileges could set a wrong owner and group
                    //==> don't allow changing any values
                    return;
                }
            }
        }

        /// <summary>
        /// Maps an ACL type to its editor; any other value throws.
        /// </summary>
        private ACLEditorViewModel GetACLVM(ACLType aclType)
        {
            switch (aclType)
            {
                case ACLType.DACL:
                    return _daclVM;
                    
                case ACLType.SACL:
                    return _saclVM;
                    
                default:
                    throw new ArgumentOutOfRangeException("GetACLVM: aclType == " + aclType);
            }
        }

        /// <summary>
        /// Message handler that routes through the private setter so the rebuild and store logic
        /// runs.
        /// </summary>
        private void HideInherited_UpdateModel(bool hideInherited)
        {
            HideInherited = hideInherited;
        }

        #endregion


        #region IObserver Implementation

        public void OnCompleted()
        {
            //Never called
        }

        public void OnError(Exception error)
        {
            //Never called
        }

        /// <summary>
        /// Called when a child class calls OnNext
        /// </summary>
        /// <param name="value"></param>
        public void OnNext(ObservableItem value)
        {
            // Only these four notifications are expected; the two protection items are accepted
            // but raise no property change here.
            Debug.Assert(value == ObservableItem.ACL_Changed 
                || value == ObservableItem.SD_Owner || value == ObservableItem.SD_DACL_IsProtected || value == ObservableItem.SD_SACL_IsProtected);
            
            switch (value)
            {
                // Owner changes made in the model are pushed to the owner binding.
                case ObservableItem.SD_Owner:
                    OnPropertyChanged("Owner");
                    break;

                case ObservableItem.ACL_Changed:
                    OnPropertyChanged("SDChangeable");
                    break;

                default:
                    break;
            }

        }

        #endregion
    }
}
