/*
 * Wraps one ACE model as an editable row in the ACL editor and keeps the security descriptor's
 * change tracking in step with edits to that row. The constructor picks a propagation view model
 * from the type of the object selected in the descriptor editor. It then listens for the
 * editor-wide propagation message and for changes to the ACE's permission dictionary. Edits made
 * through the type toggle, the trustee picker, permission check boxes or propagation changes each
 * end by marking the DACL (allow/deny) or the SACL (audit) as changed on the descriptor view
 * model. The three subclasses at the end add nothing beyond the base constructor.
 */
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.ADObjectPicker;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;
using System;
using System.Collections.Specialized;
using System.Windows.Input;
using System.Windows.Threading;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using ObjectTypes = SetACL_Studio.ExplorerTreeView.Models.ObjectTypes;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    public class ACEViewModel : ViewModelBase
    {
        /// <summary>
        /// The wrapped model; every property of this class reads or writes through it, so the row
        /// and the model never hold separate copies of the data.
        /// </summary>
        private ACE _ace;
        private readonly Dispatcher _dispatcher;
        private LevelOfDetail _levelOfDetail;
        /// <summary>
        /// Owning editor; used to reach the descriptor view model for change tracking and the
        /// selected object's type, to remove this ACE, and to check whether this row is still
        /// listed.
        /// </summary>
        private ACLEditorViewModel _aclVM;
        /// <summary>
        /// Stays null for services, printers and shares, so PropagationText then yields an empty
        /// string and PropagationWorkspace yields null.
        /// </summary>
        private ACEPropagationViewModel _propagation;

        public ACEViewModel(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }

            if (ace == null)
            {
                throw new ArgumentNullException("ace");
            }

            if (aclVM == null)
            {
                throw new ArgumentNullException("aclVM");
            }

            _aclVM = aclVM;
            _dispatcher = dispatcher;
            _ace = ace;
            _levelOfDetail = levelOfDetail;

            // The selected object must already be set on the descriptor view model before any row
            // is built, because its type decides which propagation view model is created.
            switch (_aclVM.SDVM.SelectedObject.ObjectType)
            {
                case ObjectTypes.Filesystem:
                    _propagation = new ACEPropagationViewModelFileSystem(_ace, _levelOfDetail);
                    break;
                case ObjectTypes.Registry:
                    _propagation = new ACEPropagationViewModelRegistry(_ace, _levelOfDetail);
                    break;
                case ObjectTypes.WMI:
                    _propagation = new ACEPropagationViewModelWMI(_ace, _levelOfDetail);
                    break;
                case ObjectTypes.Services:
                    // nothing to be done, permissions are not propagatable
                    break;
                case ObjectTypes.Printers:
                    // nothing to be done, permissions are not propagatable
                    break;
                case ObjectTypes.Shares:
                    // nothing to be done, permissions are not propagatable
                    break;
                // An unhandled type is only logged; construction still finishes with no
                // propagation view model.
                default:
                    // the programmer forgot to handle a type ...
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, "Unknown object type '" + _aclVM.SDVM.SelectedObject.ObjectType + "'"));
                    break;
            }

            // register for messages
            App.Messenger.Register(MessageIds.ACLEditor_PropagationChanged, PropagationChanged);

            // Every change to the permission dictionary, including the unchecking done inside the
            // handler itself, goes through ActivePermissions_CollectionChanged.
            _ace.ActivePermissions.CollectionChanged += ActivePermissions_CollectionChanged;
        }

        /// <summary>
        /// Propagation (and therefore derived string property PropagationText) changed, so publish this together with tracked change of ACL.
        /// </summary>
        private void PropagationChanged()
        {
            // The message goes to every registered row, so only rows in the editor's current ACE
            // list react to it.
            if (!_aclVM.ACEs.Contains(this)) return; // rows no longer shown stay registered, but belong to no loaded ACL
            OnPropertyChanged("PropagationText");

            // Marks the DACL or SACL as changed depending on this ACE's type.
            AddChangedACE();
        }

        /// <summary>
        /// Keeps "full" and the single permissions mutually exclusive, then rebuilds the display
        /// text. Example: keys full, read, write with full checked; adding write as true unchecks
        /// full and leaves read alone. Adding full as true unchecks read and write instead. Actions
        /// other than Add skip the exclusivity step and only refresh the display and change
        /// tracking.
        /// </summary>
        private void ActivePermissions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // gets called if we add another element to the Dictionary
                if (e.NewItems.Count < 1)
                {
                    return;
                }

                // Only the first added item is inspected, and only when it is a string-to-bool
                // pair.
                object addedItem = e.NewItems[0];
                if (!(addedItem is System.Collections.Generic.KeyValuePair<string, bool>))
                {
                    return;
                }
                var convertedItem = ((System.Collections.Generic.KeyValuePair<string, bool>)addedItem);

                if (!convertedItem.Value)
                {
                    // don't continue if element was added but not checked
                    return;
                }

                // Compared against the literal key "full"; any other key counts as a single
                // permission.
                bool fullPermissionJustAdded = (convertedItem.Key == "full");

                // "full" added, so un-check all others; and the other way around
                foreach (string key in _ace.ActivePermissions.Keys)
                {
                    if (key == "full")
                    {
                        // uncheck "full" when it was not just added
                        if (!fullPermissionJustAdded)
                        {
                            _ace.ActivePermissions[key] = false;
                        }                        
                    }
                    else
                    {
                        // uncheck single permissions when "full" was just added
                        if (fullPermissionJustAdded)
                        {
                            _ace.ActivePermissions[key] = false;
                        }
                    }
                }
            }

            // derive display permissions from list of active permissions
            _ace.DeriveDisplayPermissionsFromActivePermissions();

            // Both values are derived from the display permissions just rebuilt, so they are
            // raised after the derivation.
            OnPropertyChanged("Permissions");
            OnPropertyChanged("PermissionPercentage");

            AddChangedACE();
        }

        public ACETypes ACEType
        {
            get
            {
                return _ace.ACEType;
            }

            set
            {
                // Setting the same type again raises no change notification.
                if (_ace.ACEType == value)
                {
                    return;
                }

                _ace.ACEType = value;
                // The setter itself does not mark the DACL or SACL as changed;
                // ToggleACETypeCommand does that after setting the type.
                OnPropertyChanged("ACEType");
            }
        }

        public string Trustee
        {
            get
            {
                return _ace.Trustee.Name;
            }
        }

        /// <summary>
        /// Update the Trustee information in the underlying ACE model.
        /// </summary>
        /// <param name="trustee">Trustee to be used.</param>
        public void SetTrustee(Trustee trustee)
        {
            // Copies name and SID into the existing trustee object rather than replacing it; no
            // change is tracked here, SelectTrusteeCommand calls AddChangedACE afterwards.
            _ace.Trustee.Name = trustee.Name;
            _ace.Trustee.SID = trustee.SID;

            OnPropertyChanged("Trustee");
        }

        public string Permissions
        {
            get
            {
                return _ace.DisplayPermissions;
            }
        }

        public PermissionPercentages PermissionPercentage
        {
            get
            {
                return _ace.PermissionPercentage;
            }
        }

        public InheritedStates Inherited
        {
            get
            {
                return _ace.Inheritance;
            }
        }

        public bool IsNotInherited
        {
            get
            {
                return _ace.IsNotInherited;
            }
        }

        public string PropagationText
        {
            get
            {
                if (_propagation != null)
                {
                    return _propagation.PropagationText;
                }
                else
                {
                    return "";
                }
            }
        }

        public Propagation PropagationFlags
        {
            get
            {
                return _ace.PropagationFlags;
            }
        }

        public ICommand DeleteACECommand
        {
            get
            {
                // A new command is built on each read; it removes the model ACE, not this view
                // model, from the editor.
                return new RelayCommand(param => _aclVM.RemoveACE(_ace));
            }
        }

        /// <summary>
        /// To couple views to ViewModels by xaml DataContext binding...
        /// </summary>
        public ACEViewModel Workspace
        {
            // Returns the row itself so a view can bind its DataContext to this property.
            get
            {
                return this;
            }
        }

        public ACEPropagationViewModel PropagationWorkspace
        {
            get
            {
                return _propagation;
            }
        }

        #region Specific permissions

        /// <summary>
        /// Get the active permission dictionary like {<see cref="GenericPermissions"/>, <see cref="StandardPermissions"/>, <see cref="SpecialPermissions"/>, <see cref="RegistryRights"/>}
        /// where one value is checked or unchecked.
        /// </summary>
        public ObservableDictionary<string, bool> ActivePermissions
        {
            get
            {
                return _ace.ActivePermissions;
            }
        }

        /// <summary>
        /// Go through the dictionay with currently active permissions and concatenate to string.
        /// </summary>
        public string ActivePermissionsToString()
        {
            return _ace.ActivePermissionsToString();
        }

        public string RawPermissions
        {
            get
            {
                return _ace.RawPermissions;
            }
        }

        public bool SpecificPermissionsPresent
        {
            get
            {
                return _ace.SpecificPermissionsPresent;
            }
        }

        #endregion

        #region Commands

        public ICommand ToggleACETypeCommand
        {
            get
            {
                // Flips within one list only: Allow and Deny swap and mark the DACL, AuditSuccess
                // and AuditFailure swap and mark the SACL.
                return new RelayCommand(p =>
                    {
                        if (ACEType == ACETypes.Allow)
                        {
                            ACEType = ACETypes.Deny;
                            _aclVM.SDVM.AddChangedSDComponent(SDComponents.DACL);
                        }
                        else if (ACEType == ACETypes.Deny)
                        {
                            ACEType = ACETypes.Allow;
                            _aclVM.SDVM.AddChangedSDComponent(SDComponents.DACL);
                        }
                        else if (ACEType == ACETypes.AuditSuccess)
                        {
                            ACEType = ACETypes.AuditFailure;
                            _aclVM.SDVM.AddChangedSDComponent(SDComponents.SACL);
                        }
                        else if (ACEType == ACETypes.AuditFailure)
                        {
                            ACEType = ACETypes.AuditSuccess;
                            _aclVM.SDVM.AddChangedSDComponent(SDComponents.SACL);
                        }
                        else
                        {
                            // the programmer forgot to handle a type ...
                            App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, "Unknown ACEType '" + ACEType + "'"));
                        }
                    });
            }
        }

        public ICommand SelectTrusteeCommand
        {
            get
            {
                return new RelayCommand(p =>
                {
                    string trusteeName;
                    string trusteeSID;

                    // When the picker returns false nothing is changed and no change is tracked.
                    if (ObjectPickerHelper.UserOrGroupPicker(out trusteeName, out trusteeSID))
                    {
                        SetTrustee(new Trustee(trusteeName, trusteeSID));

                        AddChangedACE();
                    }
                });
            }
        }

        /// <summary>
        /// Add a tracked change for this ACE.
        /// </summary>
        public void AddChangedACE()
        {
            // Allow and Deny entries live in the DACL, audit entries in the SACL, so the ACE type
            // decides which component is recorded.
            if (_ace.ACEType == ACETypes.Allow || _ace.ACEType == ACETypes.Deny)
            {
                _aclVM.SDVM.AddChangedSDComponent(SDComponents.DACL);
            }
            else if (_ace.ACEType == ACETypes.AuditSuccess || _ace.ACEType == ACETypes.AuditFailure)
            {
                _aclVM.SDVM.AddChangedSDComponent(SDComponents.SACL);
            }
            else
            {
                // the programmer forgot to handle a ACE type ...
                App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, "Unknown ACE type '" + _ace.ACEType + "'"));
            }
        }

        #endregion
    }

    /// <summary>
    /// Only passes its arguments to the base constructor.
    /// </summary>
    public class ACEViewModelShares : ACEViewModel
    {
        public ACEViewModelShares(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
            : base(aclVM, dispatcher, ace, levelOfDetail)
        { }
    }

    public class ACEViewModelRegistryDetailed : ACEViewModel
    {
        public ACEViewModelRegistryDetailed(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
            : base(aclVM, dispatcher, ace, levelOfDetail)
        { }
    }

    public class ACEViewModelPrinters : ACEViewModel
    {
        public ACEViewModelPrinters(ACLEditorViewModel aclVM, Dispatcher dispatcher, ACE ace, LevelOfDetail levelOfDetail)
            : base(aclVM, dispatcher, ace, levelOfDetail)
        { }
    }
}
