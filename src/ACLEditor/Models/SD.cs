/*
 * The security descriptor of one object of the explorer tree as the editor uses it: owner, DACL
 * and SACL read through the ACL COM library, the entries shown for the level of detail, and
 * storing (after a backup that the undo panel can restore), restoring and resetting the children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.WinAPI;
using SetACLCOMLibrary;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;
using ObjectTypes = SetACL_Studio.ExplorerTreeView.Models.ObjectTypes;
using Strings = SetACL_Studio.Resources.Strings;

namespace SetACL_Studio.ACLEditor.Models
{
    /// <summary>
    /// Security descriptor of a <see cref="SystemExplorerObject"/>. The entries are kept as read
    /// (the raw ACLs) and the ACLs shown are built from them for the level of detail. Subscribers
    /// are told SD_Owner, ACL_Changed, SD_DACL_IsProtected and SD_SACL_IsProtected.
    /// </summary>
    public class SD : IObservable<ObservableItem>
    {
        private readonly ObservableItemObservers _observers = new ObservableItemObservers();
        private readonly SystemExplorerObject _object;
        private LevelOfDetail _levelOfDetail;
        private string _ownerName = "";
        private string _ownerSID = "";

        // The ACLs shown
        private ACL _dacl = new ACL();
        private ACL _sacl = new ACL();

        // The entries as read; null until the ACL was read
        private List<ACEStrings> _rawDACL;
        private List<ACEStrings> _rawSACL;
        private bool _daclIsNull;
        private bool _saclIsNull;
        private bool _daclProtected;
        private bool _saclProtected;

        public SD(SystemExplorerObject obj, LevelOfDetail levelOfDetail)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            _object = obj;
            _levelOfDetail = levelOfDetail;
            SDComponentsChanged = SDComponents.Empty;
        }

        #region Properties

        public string OwnerName
        {
            get
            {
                return _ownerName;
            }
            set
            {
                _ownerName = value;
                NotifyObservers(ObservableItem.SD_Owner);
            }
        }

        /// <summary>
        /// Empty when the owner was typed as a name; StoreSD then looks the name up.
        /// </summary>
        public string OwnerSID
        {
            get
            {
                return _ownerSID;
            }
            set
            {
                _ownerSID = value;
                NotifyObservers(ObservableItem.SD_Owner);
            }
        }

        /// <summary>
        /// Takes effect with the next DisplayACLsfromRawACLs or ReadSD.
        /// </summary>
        public LevelOfDetail LevelOfDetail
        {
            get
            {
                return _levelOfDetail;
            }
            set
            {
                _levelOfDetail = value;
            }
        }

        /// <summary>
        /// The components changed in the editor and written by StoreSD.
        /// </summary>
        public SDComponents SDComponentsChanged { get; set; }

        /// <summary>
        /// The ACL shown; an ACL not read yet is an empty one.
        /// </summary>
        public ACL GetACL(ACLType aclType)
        {
            return (aclType == ACLType.SACL) ? _sacl : _dacl;
        }

        #endregion

        #region Reading and display

        /// <summary>
        /// Reads the owner (unless it was changed in the editor) and the given ACL, and builds
        /// the entries shown for it. The SACL needs the security privilege.
        /// </summary>
        public ACLReturnCodes ReadSD(ACLType aclType)
        {
            ACLReturnCodes precondition = CheckObject();
            if (precondition != ACLReturnCodes.Success)
            {
                return precondition;
            }

            SDINFO aclInfo = (aclType == ACLType.SACL) ? SDINFO.ACL_SACL : SDINFO.ACL_DACL;
            ISetACLObject setACL = NewSetACLObject();

            int result = setACL.Read(SDINFO.SD_OWNER | aclInfo);
            if (result != 0)
            {
                return ToReturnCode(result, setACL, SetACLRunModes.list + " '" + _object.Path + "'", false);
            }

            if (!SDComponentsChanged.Has(SDComponents.Owner))
            {
                _ownerName = setACL.OwnerName;
                _ownerSID = setACL.OwnerSID;
                NotifyObservers(ObservableItem.SD_Owner);
            }

            if (aclType == ACLType.SACL)
            {
                _rawSACL = setACL.GetACEs(aclInfo);
                _saclIsNull = !setACL.IsACLPresent(aclInfo);
                _saclProtected = setACL.IsACLProtected(aclInfo);
                _sacl = BuildACL(ACLType.SACL);
                _sacl.IsProtected = _saclProtected;
            }
            else
            {
                _rawDACL = setACL.GetACEs(aclInfo);
                _daclIsNull = !setACL.IsACLPresent(aclInfo);
                _daclProtected = setACL.IsACLProtected(aclInfo);
                _dacl = BuildACL(ACLType.DACL);
                _dacl.IsProtected = _daclProtected;
            }

            NotifyObservers(ObservableItem.ACL_Changed);
            return ACLReturnCodes.Success;
        }

        /// <summary>
        /// Builds the ACLs shown again from the entries read, for the current level of detail.
        /// Changes made in the editor are dropped, and so is protection: the new ACLs start
        /// unprotected and OriginalProtectionState holds what was read.
        /// </summary>
        public void DisplayACLsfromRawACLs()
        {
            if (_rawDACL != null)
            {
                _dacl = BuildACL(ACLType.DACL);
            }
            if (_rawSACL != null)
            {
                _sacl = BuildACL(ACLType.SACL);
            }

            NotifyObservers(ObservableItem.ACL_Changed);
        }

        private ACL BuildACL(ACLType aclType)
        {
            bool isSACL = (aclType == ACLType.SACL);
            List<ACEStrings> entries = EntriesForLevelOfDetail(isSACL ? _rawSACL : _rawDACL, _levelOfDetail);

            List<ACE> aces = entries.Select(entry => new ACE(_object.ObjectType, new Trustee(entry.TrusteeName, entry.TrusteeSID), entry.Permissions, entry.ACEType, entry.Flags)).ToList();

            ObservableItem protectionItem = isSACL ? ObservableItem.SD_SACL_IsProtected : ObservableItem.SD_DACL_IsProtected;
            return new ACL(aces, isSACL ? _saclProtected : _daclProtected, isSACL ? _saclIsNull : _daclIsNull, () => NotifyObservers(protectionItem));
        }

        /// <summary>
        /// The entries shown for a level of detail. Detailed and Verbose show every entry as read.
        /// Normal joins entries of the same trustee, type and inheritance: with the same
        /// propagation their permissions are joined; with the same permissions, an entry for the
        /// object itself and an inherit-only one for children become one entry for both.
        /// </summary>
        internal static List<ACEStrings> EntriesForLevelOfDetail(List<ACEStrings> entries, LevelOfDetail levelOfDetail)
        {
            List<ACEStrings> shown = new List<ACEStrings>();

            foreach (ACEStrings entry in entries)
            {
                int index = -1;
                if (levelOfDetail == LevelOfDetail.Normal)
                {
                    index = shown.FindIndex(candidate => SameTrusteeTypeInheritance(candidate, entry));
                }

                ACEStrings merged = null;
                if (index >= 0)
                {
                    merged = Merge(shown[index], entry);
                }

                if (merged == null)
                {
                    shown.Add(entry);
                }
                else
                {
                    shown[index] = merged;
                }
            }

            return shown;
        }

        private static bool SameTrusteeTypeInheritance(ACEStrings a, ACEStrings b)
        {
            bool sameTrustee = (!string.IsNullOrEmpty(a.TrusteeSID) && !string.IsNullOrEmpty(b.TrusteeSID))
                ? string.Equals(a.TrusteeSID, b.TrusteeSID, StringComparison.OrdinalIgnoreCase)
                : string.Equals(a.TrusteeName, b.TrusteeName, StringComparison.OrdinalIgnoreCase);

            return sameTrustee
                && (a.ACEType == b.ACEType)
                && (Tokens(a.Flags).Contains("inherited") == Tokens(b.Flags).Contains("inherited"));
        }

        /// <summary>
        /// The entry that stands for both, or null if they cannot be shown as one.
        /// </summary>
        private static ACEStrings Merge(ACEStrings a, ACEStrings b)
        {
            List<string> flagsA = Tokens(a.Flags);
            List<string> flagsB = Tokens(b.Flags);
            List<string> permissionsA = Tokens(a.Permissions);
            List<string> permissionsB = Tokens(b.Permissions);

            if ((flagsA.Count == flagsB.Count) && !flagsA.Except(flagsB).Any())
            {
                string permissions = string.Join("+", permissionsA.Union(permissionsB).ToArray());
                return new ACEStrings(a.TrusteeName, a.TrusteeSID, permissions, a.ACEType, a.Flags);
            }

            bool samePermissions = (permissionsA.Count == permissionsB.Count) && !permissionsA.Except(permissionsB).Any();
            if (samePermissions
                && (flagsA.Contains("inherit_only") != flagsB.Contains("inherit_only"))
                && (flagsA.Contains("no_propagate_inherit") == flagsB.Contains("no_propagate_inherit")))
            {
                List<string> flags = new List<string>();
                foreach (string flag in new string[] { "container_inherit", "object_inherit", "no_propagate_inherit", "inherited" })
                {
                    if (flagsA.Contains(flag) || flagsB.Contains(flag))
                    {
                        flags.Add(flag);
                    }
                }
                return new ACEStrings(a.TrusteeName, a.TrusteeSID, a.Permissions, a.ACEType, string.Join("+", flags.ToArray()));
            }

            return null;
        }

        private static List<string> Tokens(string text)
        {
            return text.Split('+').Where(token => token.Length > 0).ToList();
        }

        #endregion

        #region Writing

        /// <summary>
        /// Writes the changed components: first a backup of the whole descriptor in the local
        /// storage folder, then owner and ACLs as shown (explicit entries; inherited ones too
        /// when the ACL is protected, as they are no longer inherited then), then an undo item
        /// that restores the backup.
        /// </summary>
        public ACLReturnCodes StoreSD()
        {
            ACLReturnCodes precondition = CheckObject();
            if (precondition != ACLReturnCodes.Success)
            {
                return precondition;
            }
            if (SDComponentsChanged == SDComponents.Empty)
            {
                return ACLReturnCodes.Unchanged;
            }

            ISetACLObject setACL = NewSetACLObject();

            string backupFile = BackupFileName();
            int result = setACL.Backup(backupFile);
            if (result != 0)
            {
                return ToReturnCode(result, setACL, SetACLRunModes.backupSD + " '" + _object.Path + "'", true);
            }

            SDINFO components = 0;
            if (SDComponentsChanged.Has(SDComponents.Owner))
            {
                components |= SDINFO.SD_OWNER;
                result = setACL.SetOwner(string.IsNullOrEmpty(_ownerSID) ? _ownerName : _ownerSID);
            }
            if ((result == 0) && SDComponentsChanged.Has(SDComponents.DACL))
            {
                components |= SDINFO.ACL_DACL;
                result = SetACLEntries(setACL, SDINFO.ACL_DACL, _dacl);
            }
            if ((result == 0) && SDComponentsChanged.Has(SDComponents.SACL))
            {
                components |= SDINFO.ACL_SACL;
                result = SetACLEntries(setACL, SDINFO.ACL_SACL, _sacl);
            }
            if (result == 0)
            {
                result = setACL.Write(components);
            }
            if (result != 0)
            {
                return ToReturnCode(result, setACL, SetACLRunModes.storeSD + " '" + _object.Path + "'", true);
            }

            App.AddUndoItem(new UndoItem(UndoAction.SD, new List<string> { _object.Path }, backupFile, Strings.MainWindow_Undo_SettingsSaved, new string[] { _object.DisplayName }));
            return ACLReturnCodes.Success;
        }

        private static int SetACLEntries(ISetACLObject setACL, SDINFO aclInfo, ACL acl)
        {
            // A NULL ACL the user added nothing to stays NULL
            if (!acl.IsNull || (acl.ACEs.Count > 0))
            {
                setACL.ClearACL(aclInfo);
            }

            foreach (ACE ace in acl.ACEs)
            {
                if (!ace.IsNotInherited && !acl.IsProtected)
                {
                    // Inherited entries are the parent's
                    continue;
                }

                string trustee = string.IsNullOrEmpty(ace.Trustee.SID) ? ace.Trustee.Name : ace.Trustee.SID;
                string permissions = string.Join("+", ace.ActivePermissions.Where(entry => entry.Value && !string.IsNullOrEmpty(entry.Key)).Select(entry => entry.Key).ToArray());

                int result = setACL.AddACE(aclInfo, trustee, permissions, ACE.ACETypeToAccessMode(ace.ACEType), ACE.PropagationToInt(ace.PropagationFlags));
                if (result != 0)
                {
                    return result;
                }
            }

            setACL.SetProtection(aclInfo, acl.IsProtected);
            return 0;
        }

        /// <summary>
        /// Writes a backup taken by StoreSD back to the object it names.
        /// </summary>
        public ACLReturnCodes RestoreSD(string backupFile)
        {
            // The object may be another than the one selected now
            ISetACLObject setACL = new SetACLObject();
            return ToReturnCode(setACL.Restore(backupFile), setACL, SetACLRunModes.restoreSD + " '" + backupFile + "'", true);
        }

        /// <summary>
        /// Removes the explicit entries of the given ACL from everything below the object and
        /// turns inheritance on there.
        /// </summary>
        public ACLReturnCodes ResetChildACLs(ACLType aclType)
        {
            ACLReturnCodes precondition = CheckObject();
            if (precondition != ACLReturnCodes.Success)
            {
                return precondition;
            }

            ISetACLObject setACL = NewSetACLObject();
            int result = setACL.ResetChildren((aclType == ACLType.SACL) ? SDINFO.ACL_SACL : SDINFO.ACL_DACL);
            return ToReturnCode(result, setACL, SetACLRunModes.resetChildACLs + " '" + _object.Path + "'", true);
        }

        /// <summary>
        /// Sets the object's owner on everything below it.
        /// </summary>
        public ACLReturnCodes SetOwnerRecursively()
        {
            ACLReturnCodes precondition = CheckObject();
            if (precondition != ACLReturnCodes.Success)
            {
                return precondition;
            }

            ISetACLObject setACL = NewSetACLObject();
            return ToReturnCode(setACL.ResetChildren(SDINFO.SD_OWNER), setACL, SetACLRunModes.resetChildOwners + " '" + _object.Path + "'", true);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Virtual objects have no descriptor; WMI namespaces need administrative rights.
        /// </summary>
        private ACLReturnCodes CheckObject()
        {
            if (_object.IsVirtual)
            {
                return ACLReturnCodes.VirtualObject;
            }
            if ((_object.ObjectType == ObjectTypes.WMI) && !App.IsUserAdmin)
            {
                return ACLReturnCodes.WMINoAdmin;
            }
            return ACLReturnCodes.Success;
        }

        private ISetACLObject NewSetACLObject()
        {
            ISetACLObject setACL = new SetACLObject();
            setACL.SetObject(_object.Path, (int)_object.ObjectType);
            return setACL;
        }

        /// <summary>
        /// A new file in the local storage folder named after the object and the time.
        /// </summary>
        private string BackupFileName()
        {
            string name = _object.DisplayName;
            foreach (char invalid in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(invalid, '_');
            }
            return Path.Combine(FileSystemHelpers.GetLocalStorageFolder(), "SD backup " + name + " " + DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".txt");
        }

        /// <summary>
        /// Win32 result of the library to the editor's result. Errors are logged with the task
        /// (run mode and object), and with logAll (writing) the other failures too.
        /// </summary>
        private static ACLReturnCodes ToReturnCode(int result, ISetACLObject setACL, string task, bool logAll)
        {
            ACLReturnCodes returnCode;
            switch (result)
            {
                case (int)NativeConstants.Win32ErrorCodes.ERROR_SUCCESS:
                    return ACLReturnCodes.Success;
                case (int)NativeConstants.Win32ErrorCodes.ERROR_ACCESS_DENIED:
                case 1314:      // ERROR_PRIVILEGE_NOT_HELD
                    returnCode = ACLReturnCodes.AccessDenied;
                    break;
                case (int)NativeConstants.Win32ErrorCodes.ERROR_FILE_NOT_FOUND:
                case 3:         // ERROR_PATH_NOT_FOUND
                case 53:        // ERROR_BAD_NETPATH
                case 67:        // ERROR_BAD_NET_NAME
                case 123:       // ERROR_INVALID_NAME
                case 161:       // ERROR_BAD_PATHNAME
                case 1060:      // ERROR_SERVICE_DOES_NOT_EXIST
                case 1722:      // RPC_S_SERVER_UNAVAILABLE
                case 1801:      // ERROR_INVALID_PRINTER_NAME
                case 2310:      // NERR_NetNameNotFound
                    returnCode = ACLReturnCodes.ObjectUnavailable;
                    break;
                default:
                    returnCode = ACLReturnCodes.Error;
                    break;
            }

            if (logAll || (returnCode == ACLReturnCodes.Error))
            {
                App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.SetACLError_1var, task + ": " + setACL.LastErrorMessage));
            }
            return returnCode;
        }

        #endregion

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
