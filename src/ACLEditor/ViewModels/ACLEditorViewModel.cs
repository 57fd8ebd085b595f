/*
 * View model of one ACL (DACL or SACL) of the security descriptor loaded in the SD editor: the
 * list of ACE view models, the text shown instead of the list, protection from inheritance, and
 * adding and removing entries.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Threading;
using SetACL_Studio.ACLEditor.Models;
using SetACL_Studio.ADObjectPicker;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using ObjectTypes = SetACL_Studio.ExplorerTreeView.Models.ObjectTypes;
using Strings = SetACL_Studio.Resources.Strings;

namespace SetACL_Studio.ACLEditor.ViewModels
{
    /// <summary>
    /// Shows the entries of one ACL of <see cref="SDVM"/>'s security descriptor. The ACE list is
    /// only changed on the dispatcher thread, as loading runs on the thread of the selection
    /// message. Observers are told <see cref="ObservableItem.ACL_Changed"/> whenever the ACL was
    /// loaded or changed here.
    /// </summary>
    public class ACLEditorViewModel : ViewModelBase, IObservable<ObservableItem>
    {
        private readonly Dispatcher _dispatcher;
        private readonly SDEditorViewModel _sdVM;
        private readonly ACLType _aclType;
        private readonly ObservableCollection<ACEViewModel> _aces;
        private readonly ObservableItemObservers _observers = new ObservableItemObservers();

        private bool _aclProtectionVisible;
        private bool _appliesToColumnVisible;
        private string _overlayText;

        /// <summary>
        /// The SD this ACL was last read from and the result; ACLChangeable only holds while the
        /// editor still shows that SD.
        /// </summary>
        private SD _sdRead;
        private ACLReturnCodes _readResult;

        /// <summary>
        /// Runs inside SDEditorViewModel's constructor, before its fields are set: nothing may be
        /// read from the SD editor here.
        /// </summary>
        public ACLEditorViewModel(Dispatcher dispatcher, SDEditorViewModel sdVM, ACLType aclType)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            if (sdVM == null)
            {
                throw new ArgumentNullException("sdVM");
            }

            _dispatcher = dispatcher;
            _sdVM = sdVM;
            _aclType = aclType;
            _aces = new ObservableCollection<ACEViewModel>();
            _overlayText = "";
            _readResult = ACLReturnCodes.Error;
        }

        #region Properties

        public SDEditorViewModel SDVM
        {
            get
            {
                return _sdVM;
            }
        }

        /// <summary>
        /// The entries shown; inherited ones are left out while SDVM.HideInherited.
        /// </summary>
        public ObservableCollection<ACEViewModel> ACEs
        {
            get
            {
                return _aces;
            }
        }

        /// <summary>
        /// Text shown instead of the ACE list (loading, virtual, denied, unavailable, null or empty
        /// ACL, WMI without admin rights, error); empty while the list is shown.
        /// </summary>
        public string OverlayText
        {
            get
            {
                return _overlayText;
            }
            private set
            {
                if (_overlayText == value)
                {
                    return;
                }
                _overlayText = value;
                OnPropertyChanged("OverlayText");
                OnPropertyChanged("OverlayVisible");
            }
        }

        public bool OverlayVisible
        {
            get
            {
                return !string.IsNullOrEmpty(_overlayText);
            }
        }

        /// <summary>
        /// Whether the protection from inheritance can be shown for the selected object.
        /// </summary>
        public bool ACLProtectionVisible
        {
            get
            {
                return _aclProtectionVisible;
            }
            set
            {
                if (_aclProtectionVisible == value)
                {
                    return;
                }
                _aclProtectionVisible = value;
                OnPropertyChanged("ACLProtectionVisible");
            }
        }

        /// <summary>
        /// Whether the "applies to" column is shown (containers only).
        /// </summary>
        public bool AppliesToColumnVisible
        {
            get
            {
                return _appliesToColumnVisible;
            }
            set
            {
                if (_appliesToColumnVisible == value)
                {
                    return;
                }
                _appliesToColumnVisible = value;
                OnPropertyChanged("AppliesToColumnVisible");
            }
        }

        /// <summary>
        /// True once this ACL of the SD shown was read completely from an object that is not
        /// virtual.
        /// </summary>
        public bool ACLChangeable
        {
            get
            {
                return (_sdRead != null)
                    && (_sdRead == _sdVM.SD)
                    && (_readResult == ACLReturnCodes.Success)
                    && (_sdVM.SelectedObject != null)
                    && (!_sdVM.SelectedObject.IsVirtual);
            }
        }

        /// <summary>
        /// The ACL inherits from the parent. Setting it changes the ACL's protection and records
        /// the ACL as changed; an ACL not read completely is left as it is.
        /// </summary>
        public bool IsNotProtected
        {
            get
            {
                if (_sdVM.SD == null)
                {
                    return true;
                }
                return !_sdVM.SD.GetACL(_aclType).IsProtected;
            }
            set
            {
                if (!ACLChangeable || (value == IsNotProtected))
                {
                    return;
                }

                _sdVM.SD.GetACL(_aclType).IsProtected = !value;
                _sdVM.AddChangedSDComponent(ChangedComponent);

                OnPropertyChanged("IsNotProtected");
                NotifyObservers(ObservableItem.ACL_Changed);
            }
        }

        /// <summary>
        /// Adds an entry for a user or group picked in the directory object picker.
        /// </summary>
        public ICommand AddACECommand
        {
            get
            {
                return new RelayCommand(param => AddACE(), param => ACLChangeable);
            }
        }

        private SDComponents ChangedComponent
        {
            get
            {
                return (_aclType == ACLType.DACL) ? SDComponents.DACL : SDComponents.SACL;
            }
        }

        #endregion

        #region Loading

        /// <summary>
        /// Reads this ACL of SDVM's SD unless it was read already and no reset is asked, fills
        /// ACEs and sets the text shown instead of the list. Returns false if the SD could not be
        /// read completely.
        /// </summary>
        public bool LoadDataAndPopulateViewModel(bool enforceReset)
        {
            SD sd = _sdVM.SD;
            if (sd == null)
            {
                return false;
            }

            if (enforceReset || (_sdRead != sd))
            {
                OverlayText = Strings.ACLEditor_Overlay_Loading;

                ACLReturnCodes readResult = sd.ReadSD(_aclType);
                if (sd != _sdVM.SD)
                {
                    // Another object was selected while this one was read: its load shows it
                    return false;
                }
                _readResult = readResult;
                _sdRead = sd;
            }

            BuildViewModelFromModel_ACEs();

            OnPropertyChanged("ACLChangeable");
            OnPropertyChanged("IsNotProtected");
            NotifyObservers(ObservableItem.ACL_Changed);

            // The commands' states depend on what was read; WPF asks them again only on input.
            RunOnDispatcher(CommandManager.InvalidateRequerySuggested);

            return _readResult == ACLReturnCodes.Success;
        }

        /// <summary>
        /// Builds the ACE view models again from the ACL model (after a reload, a change of the
        /// level of detail or of HideInherited). Nothing is shown unless the ACL was read.
        /// </summary>
        public void BuildViewModelFromModel_ACEs()
        {
            List<ACEViewModel> aceVMs = new List<ACEViewModel>();
            SD sd = _sdVM.SD;

            if ((sd != null) && (_sdRead == sd) && (_readResult == ACLReturnCodes.Success))
            {
                foreach (ACE ace in sd.GetACL(_aclType).ACEs)
                {
                    if (_sdVM.HideInherited && !ace.IsNotInherited)
                    {
                        continue;
                    }
                    aceVMs.Add(CreateACEViewModel(ace));
                }
            }

            RunOnDispatcher(() =>
                {
                    _aces.Clear();
                    foreach (ACEViewModel aceVM in aceVMs)
                    {
                        _aces.Add(aceVM);
                    }
                });

            UpdateOverlayText();
        }

        /// <summary>
        /// Empties the list; call on the dispatcher thread.
        /// </summary>
        public void ClearACEs()
        {
            _aces.Clear();
        }

        /// <summary>
        /// The ACE view model class for the object type and the level of detail.
        /// </summary>
        private ACEViewModel CreateACEViewModel(ACE ace)
        {
            LevelOfDetail levelOfDetail = _sdVM.LevelOfDetail;
            bool detailed = (levelOfDetail != LevelOfDetail.Normal);

            switch (_sdVM.SelectedObject.ObjectType)
            {
                case ObjectTypes.Filesystem:
                    if (detailed)
                    {
                        return new ACEViewModelFileSystemDetailed(this, _dispatcher, ace, levelOfDetail);
                    }
                    return new ACEViewModelFileSystem(this, _dispatcher, ace, levelOfDetail);

                case ObjectTypes.Registry:
                    if (detailed)
                    {
                        return new ACEViewModelRegistryDetailed(this, _dispatcher, ace, levelOfDetail);
                    }
                    return new ACEViewModelRegistry(this, _dispatcher, ace, levelOfDetail);

                case ObjectTypes.Printers:
                    if (detailed)
                    {
                        return new ACEViewModelPrintersDetailed(this, _dispatcher, ace, levelOfDetail);
                    }
                    return new ACEViewModelPrinters(this, _dispatcher, ace, levelOfDetail);

                case ObjectTypes.Shares:
                    return new ACEViewModelShares(this, _dispatcher, ace, levelOfDetail);

                case ObjectTypes.WMI:
                    return new ACEViewModelWMIDetailed(this, _dispatcher, ace, levelOfDetail);

                default:
                    // Services
                    return new ACEViewModel(this, _dispatcher, ace, levelOfDetail);
            }
        }

        /// <summary>
        /// The text instead of the list follows the read result, then the ACL's state.
        /// </summary>
        private void UpdateOverlayText()
        {
            SD sd = _sdVM.SD;
            if ((sd == null) || (_sdRead != sd))
            {
                OverlayText = "";
                return;
            }

            switch (_readResult)
            {
                case ACLReturnCodes.Success:
                    break;
                case ACLReturnCodes.VirtualObject:
                    OverlayText = Strings.ACLEditor_Overlay_VirtualObject;
                    return;
                case ACLReturnCodes.ObjectUnavailable:
                    OverlayText = Strings.ACLEditor_Overlay_ObjectUnavailable;
                    return;
                case ACLReturnCodes.AccessDenied:
                    OverlayText = Strings.ACLEditor_Overlay_AccessDenied;
                    return;
                case ACLReturnCodes.WMINoAdmin:
                    OverlayText = Strings.ACLEditor_Overlay_WMINoAdmin;
                    return;
                default:
                    OverlayText = Strings.ACLEditor_Overlay_Error;
                    return;
            }

            ACL acl = sd.GetACL(_aclType);
            if (acl.IsNull && (acl.ACEs.Count == 0))
            {
                OverlayText = (_aclType == ACLType.DACL) ? Strings.ACLEditor_Overlay_NullDacl : Strings.ACLEditor_Overlay_NullSacl;
            }
            else if (acl.IsEmpty)
            {
                OverlayText = (_aclType == ACLType.DACL) ? Strings.ACLEditor_Overlay_NoACEsDacl : Strings.ACLEditor_Overlay_NoACEsSacl;
            }
            else
            {
                OverlayText = "";
            }
        }

        #endregion

        #region Editing

        /// <summary>
        /// Adds an explicit entry for a picked trustee: allowing (DACL) or auditing success (SACL)
        /// the basic read level of the object type, inherited like Windows does for new entries.
        /// </summary>
        private void AddACE()
        {
            string trusteeName;
            string trusteeSID;

            if (!ObjectPickerHelper.UserOrGroupPicker(out trusteeName, out trusteeSID))
            {
                //User cancel
                return;
            }

            SystemExplorerObject selectedObject = _sdVM.SelectedObject;
            string permissions;
            string inheritanceFlags = "";

            switch (selectedObject.ObjectType)
            {
                case ObjectTypes.Printers:
                    permissions = "print";
                    break;
                case ObjectTypes.WMI:
                    permissions = "enable_account";
                    break;
                default:
                    permissions = "read";
                    break;
            }

            if (selectedObject.IsContainer)
            {
                if (selectedObject.ObjectType == ObjectTypes.Filesystem)
                {
                    inheritanceFlags = "container_inherit+object_inherit";
                }
                else if (selectedObject.ObjectType == ObjectTypes.Registry)
                {
                    inheritanceFlags = "container_inherit";
                }
            }

            string aceType = (_aclType == ACLType.DACL) ? "allow" : "audit_success";
            ACE ace = new ACE(selectedObject.ObjectType, new Trustee(trusteeName, trusteeSID), permissions, aceType, inheritanceFlags);

            // Explicit entries come before the inherited ones
            List<ACE> aces = _sdVM.SD.GetACL(_aclType).ACEs;
            int index = aces.FindIndex(entry => !entry.IsNotInherited);
            if (index < 0)
            {
                index = aces.Count;
            }
            aces.Insert(index, ace);

            _sdVM.AddChangedSDComponent(ChangedComponent);

            BuildViewModelFromModel_ACEs();
            NotifyObservers(ObservableItem.ACL_Changed);
        }

        /// <summary>
        /// Removes an entry from the ACL and the list, and records the ACL as changed.
        /// </summary>
        public void RemoveACE(ACE ace)
        {
            if (_sdVM.SD == null)
            {
                return;
            }

            _sdVM.SD.GetACL(_aclType).ACEs.Remove(ace);
            _sdVM.AddChangedSDComponent(ChangedComponent);

            BuildViewModelFromModel_ACEs();
            NotifyObservers(ObservableItem.ACL_Changed);
        }

        #endregion

        private void RunOnDispatcher(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.Invoke(action);
            }
        }

        #region IObservable Implementation

        public IDisposable Subscribe(IObserver<ObservableItem> observer)
        {
            return _observers.Subscribe(observer);
        }

        private void NotifyObservers(ObservableItem item)
        {
            _observers.Notify(item);
        }

        #endregion
    }
}
