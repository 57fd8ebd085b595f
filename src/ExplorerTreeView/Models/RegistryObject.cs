/*
 * Registry keys in the explorer tree. The roots are the hives HKRegistryKey accepts (five on the
 * local computer, HKLM and HKU on a remote one); Path is like "HKLM\SOFTWARE\X" and FullPath adds
 * "\\PC\" for a remote computer. Key is the HKRegistryKey of the current path; it follows every
 * change of Path, so a renamed key and its subtree act on their new names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class RegistryObject : ObjectBase
    {
        private const int ERROR_ACCESS_DENIED = 5;
        private const int ERROR_NO_MORE_ITEMS = 259;

        /// <summary>
        /// Short names of the hives shown on the local computer.
        /// </summary>
        private static readonly string[] _localHives = { "HKCR", "HKCU", "HKLM", "HKU", "HKCC" };

        /// <summary>
        /// Short names of the hives a remote computer's registry offers.
        /// </summary>
        private static readonly string[] _remoteHives = { "HKLM", "HKU" };

        private HKRegistryKey _key;

        public RegistryObject(String remoteComputer, String path, IconTypes iconType, bool isRoot)
            : base(remoteComputer, path, iconType, ObjectTypes.Registry, true, isRoot)
        {
        }

        /// <summary>
        /// The key this object stands for.
        /// </summary>
        public HKRegistryKey Key
        {
            get
            {
                return _key;
            }
        }

        /// <summary>
        /// Setting the path (also from the base constructor, after RemoteComputer) builds the
        /// key from it: the first element is the hive, the rest the subkey path.
        /// </summary>
        public override String Path
        {
            get
            {
                return base.Path;
            }
            set
            {
                base.Path = value;
                int separator = value.IndexOf('\\');
                if (separator == -1)
                {
                    _key = new HKRegistryKey(RemoteComputer, value, String.Empty);
                }
                else
                {
                    _key = new HKRegistryKey(RemoteComputer, value.Substring(0, separator), value.Substring(separator + 1));
                }
            }
        }

        /// <summary>
        /// The last element of the path: "HKLM" for the hive, "X" for "HKLM\SOFTWARE\X".
        /// </summary>
        public override String Name
        {
            get
            {
                return FileSystemHelpers.GetLastPathElement(this.Path);
            }
        }

        /// <summary>
        /// Whether the key has subkeys, without reading them all. A key that cannot be opened
        /// is marked access denied (error 5) or unavailable (any other error), and logged.
        /// </summary>
        public override bool HasChildren
        {
            get
            {
                bool hasSubkeys;
                int result = _key.HasSubkeys(out hasSubkeys);

                if (result == ERROR_ACCESS_DENIED)
                {
                    IsAccessDenied = true;
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.InsufficientPermissionsAtPath_1var, new string[] { FullPath }));
                }
                else if ((result != 0) && (result != ERROR_NO_MORE_ITEMS))
                {
                    IsUnavailable = true;
                    RaiseIsUnavailableChangedEvent();
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.PathUnavailable_2var, new string[] { FullPath, result + " (" + new Win32Exception(result).Message + ")" }));
                }

                return hasSubkeys;
            }
        }

        /// <summary>
        /// The subkeys, read on first access and kept until DeleteChildren.
        /// </summary>
        public override List<ObjectBase> Children
        {
            get
            {
                if (_children != null)
                {
                    return _children;
                }

                // Filled first and stored at the end, so a reader on another thread never sees a
                // half-filled list.
                List<ObjectBase> children = new List<ObjectBase>();
                foreach (string subkey in _key.GetSubkeys())
                {
                    children.Add(new RegistryObject(RemoteComputer, this.Path + "\\" + subkey, IconTypes.RegistryKey, false));
                }
                _children = children;
                return _children;
            }
        }

        /// <summary>
        /// The hives of the computer as roots: five locally, HKLM and HKU remotely.
        /// </summary>
        public static List<ObjectBase> GetRootObjects(String remoteComputer)
        {
            List<ObjectBase> rootObjects = new List<ObjectBase>();
            foreach (string hive in String.IsNullOrEmpty(remoteComputer) ? _localHives : _remoteHives)
            {
                rootObjects.Add(new RegistryObject(remoteComputer, hive, IconTypes.RegistryHive, true));
            }
            return rootObjects;
        }
    }
}
