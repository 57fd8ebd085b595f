/*
 * Wraps one registry key, named by an optional remote computer, a hive name and a subpath, over
 * the Win32 registry API. The constructor maps the hive name to a predefined root handle and a
 * short name. The enumeration queries open the key lazily through OpenKey into the shared _key
 * field and release it through CloseKey at the end of each query. Rename, Delete and CreateSubkey
 * instead get their own root through OpenRoot and CloseRoot. The last Win32 result is kept in
 * _apiError, and connection, rename, delete and create failures are sent as log items through
 * App.Messenger.
 */
namespace SetACL_Studio.Helpers
{
    using Microsoft.Win32.SafeHandles;
    using SetACL_Studio.Models;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Text;

    public class HKRegistryKey
    {
        /// <summary>
        /// _hive holds the root handle chosen by the constructor. _key holds the handle being
        /// enumerated, or zero when none is open; GetSubkeys and HasSubkeys test it to decide
        /// whether to call OpenKey.
        /// </summary>
        private nuint _hive = UIntPtr.Zero;
        private nuint _key = UIntPtr.Zero;

        /// <summary>
        /// CharSet.Unicode makes these imports pass UTF-16 strings to the wide-character registry
        /// functions.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int RegOpenKeyEx(nuint hKey, string subKey, int ulOptions, RegSAM samDesired, out nuint hkResult);

        /// <summary>
        /// SECURITY_ATTRIBUTES is a class, so it is marshalled as a pointer, and passing null gives
        /// the API a NULL pointer.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        internal static extern int RegCreateKeyEx(nuint hKey, string lpSubKey, int Reserved, string lpClass, RegOption dwOptions, RegSAM samDesired, SECURITY_ATTRIBUTES lpSecurityAttributes, out nuint phkResult, out RegResult lpdwDisposition);

        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        private static extern int RegConnectRegistry(string lpmachineName, nuint hKey, out nuint phKResult);

        [DllImport("advapi32.dll")]
        internal static extern int RegCloseKey(nuint hKey);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegRenameKey(nuint hKey, string lpSubKeyName, string lpNewKeyName);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int RegDeleteTree(nuint hKey, string lpSubKey);

        /// <summary>
        /// lpcbName is in and out: it carries the buffer size in characters and comes back as the
        /// length of the name copied. The reserved, class and class-size arguments are passed as
        /// zero pointers.
        /// </summary>
        [DllImport("advapi32.dll", CharSet=CharSet.Unicode)]
        private static extern int RegEnumKeyEx(nuint hkey, uint index, StringBuilder lpName, ref uint lpcbName, nint reserved, nint lpClass, nint lpcbClass, out long lpftLastWriteTime);

        /// <summary>
        /// These are the predefined root handles of the Win32 API. CloseKey compares _key against
        /// all seven of them so that none is ever closed.
        /// </summary>
        internal static nuint HKEY_CLASSES_ROOT = new UIntPtr(0x80000000L);
        internal static nuint HKEY_CURRENT_CONFIG = new UIntPtr(0x80000005L);
        internal static nuint HKEY_CURRENT_USER = new UIntPtr(0x80000001L);
        internal static nuint HKEY_DYN_DATA = new UIntPtr(0x80000006L);
        internal static nuint HKEY_LOCAL_MACHINE = new UIntPtr(0x80000002L);
        internal static nuint HKEY_PERFORMANCE_DATA = new UIntPtr(0x80000004L);
        internal static nuint HKEY_USERS = new UIntPtr(0x80000003L);
        /// <summary>
        /// A registry key name is at most 255 characters, so the buffers add one more for the
        /// terminating null.
        /// </summary>
        internal const int MAX_REG_KEYNAME_SIZE = 0xff;
        private string _remoteComputer;
        private string _hiveName;
        private string _subPath;
        /// <summary>
        /// Holds the Win32 result of the last registry call, where 0 means success. OpenKey, the
        /// enumeration loops and the edit methods all overwrite it.
        /// </summary>
        private int _apiError;

        /// <summary>
        /// hiveName is matched case-insensitively in its short or long form; a null or empty
        /// remoteComputer means the local machine. For example, "hkey_users" sets _hive to
        /// HKEY_USERS and _hiveName to "HKU". An empty hiveName also throws ArgumentNullException.
        /// </summary>
        public HKRegistryKey(string remoteComputer, string hiveName, string subPath)
        {
            if (string.IsNullOrEmpty(hiveName))
            {
                throw new ArgumentNullException("hiveName");
            }
            _remoteComputer = remoteComputer;
            _subPath = subPath;
            // Locally, five hives are accepted: HKLM, HKCR, HKU, HKCU and HKCC.
            if (string.IsNullOrEmpty(_remoteComputer))
            {
                if ((string.Compare(hiveName, "HKLM", true) == 0) || (string.Compare(hiveName, "HKEY_LOCAL_MACHINE", true) == 0))
                {
                    _hive = HKEY_LOCAL_MACHINE;
                    _hiveName = "HKLM";
                }
                else if ((string.Compare(hiveName, "HKCR", true) == 0) || (string.Compare(hiveName, "HKEY_CLASSES_ROOT", true) == 0))
                {
                    _hive = HKEY_CLASSES_ROOT;
                    _hiveName = "HKCR";
                }
                else if ((string.Compare(hiveName, "HKU", true) == 0) || (string.Compare(hiveName, "HKEY_USERS", true) == 0))
                {
                    _hive = HKEY_USERS;
                    _hiveName = "HKU";
                }
                else if ((string.Compare(hiveName, "HKCU", true) == 0) || (string.Compare(hiveName, "HKEY_CURRENT_USER", true) == 0))
                {
                    _hive = HKEY_CURRENT_USER;
                    _hiveName = "HKCU";
                }
                else if ((string.Compare(hiveName, "HKCC", true) == 0) || (string.Compare(hiveName, "HKEY_CURRENT_CONFIG", true) == 0))
                {
                    _hive = HKEY_CURRENT_CONFIG;
                    _hiveName = "HKCC";
                }
                else
                {
                    throw new ArgumentException("Unsupported local registry root: " + hiveName);
                }
            }
            else if ((string.Compare(hiveName, "HKLM", true) == 0) || (string.Compare(hiveName, "HKEY_LOCAL_MACHINE", true) == 0))
            {
                // With a remote computer, only HKLM and HKU are accepted; for example, HKCU with a
                // computer name throws.
                _hive = HKEY_LOCAL_MACHINE;
                _hiveName = "HKLM";
            }
            else if ((string.Compare(hiveName, "HKU", true) == 0) || (string.Compare(hiveName, "HKEY_USERS", true) == 0))
            {
                _hive = HKEY_USERS;
                _hiveName = "HKU";
            }
            else
            {
                throw new ArgumentException("Unsupported remote registry root: " + hiveName);
            }
        }

        /// <summary>
        /// Leaves the handle to enumerate in _key (zero on failure) and the Win32 result in
        /// _apiError. Returns true only when _apiError is 0.
        /// </summary>
        private bool OpenKey()
        {
            nuint remoteRootKey = UIntPtr.Zero;
            // Starts from the predefined root. For a remote computer, the connected root replaces
            // it before the subkey is opened.
            _key = _hive;

            if (!string.IsNullOrEmpty(_remoteComputer))
            {
                _apiError = RegConnectRegistry(_remoteComputer, _hive, out remoteRootKey);
                if (_apiError != 0)
                {
                    // This error code gets a message with only the computer name; other codes add
                    // the system's text for the error.
                    if (_apiError == 53)
                    {
                        // The network path was not found
                        App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.RemoteRegistryNotAccessible_1var, new string[] { _remoteComputer }));
                    }
                    else
                    {
                        string errDescr = new Win32Exception(_apiError).Message;
                        App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.RemoteRegistryNotAccessible_2var, new string[] { _remoteComputer, errDescr }));
                    }
                    // A failed connection leaves no handle, so the next query connects again.
                    _key = UIntPtr.Zero;
                    return false;
                }
                _key = remoteRootKey;
            }

            nuint hkResult = UIntPtr.Zero;
            nuint lpKey = UIntPtr.Zero;

            try
            {
                _apiError = RegOpenKeyEx(_key, _subPath, 0, RegSAM.Read, out hkResult);

                // The code goes on when the plain read open worked or was denied access. It then
                // asks RegCreateKeyEx with the backup/restore option for a handle, which can reach
                // a key whose access list refuses the plain read.
                if (((hkResult != UIntPtr.Zero) && (_apiError == 0)) || (_apiError == (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_ACCESS_DENIED))
                {
                    RegResult lpdwDisposition;

                    int err = RegCreateKeyEx(_key, _subPath, 0, null, RegOption.BackupRestore, RegSAM.Read, null, out lpKey, out lpdwDisposition);

                    // If this call made the key rather than opening it, that is logged, both
                    // handles are closed, and false is returned.
                    if (lpdwDisposition == RegResult.CreatedNewKey)
                    {
                        App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.UnintentionallyCreatedRegKey_1var, new string[] { _remoteComputer + "\\" + _hiveName + "\\" + _subPath }));
                        _key = UIntPtr.Zero;
                        if (hkResult != UIntPtr.Zero)
                        {
                            RegCloseKey(hkResult);
                            hkResult = UIntPtr.Zero;
                        }
                        if (lpKey != UIntPtr.Zero)
                        {
                            RegCloseKey(lpKey);
                            lpKey = UIntPtr.Zero;
                        }
                        return false;
                    }
                    else
                    {
                        // The backup/restore handle wins when it opened, and its 0 replaces
                        // _apiError. For example, a plain open that returns access denied followed
                        // by a create that returns 0 leaves _key set to lpKey, and OpenKey returns
                        // true.
                        if ((lpKey != UIntPtr.Zero) && (err == 0))
                        {
                            _key = lpKey;
                            _apiError = err;
                            // free
                            if (hkResult != UIntPtr.Zero)
                            {
                                RegCloseKey(hkResult);
                                hkResult = UIntPtr.Zero;
                            }
                        }
                        else if (_apiError == 0)
                        {
                            _key = hkResult;
                        }
                        else
                        {
                            // Neither handle is usable; _apiError still holds the plain open's
                            // error, so the check below returns false.
                            _key = UIntPtr.Zero;
                        }
                    }
                }
            }
            finally
            {
                // The connected remote root is released here. The subkey handle opened from it
                // stays valid in _key after its parent is closed.
                if (remoteRootKey != UIntPtr.Zero)
                {
                    RegCloseKey(remoteRootKey);
                    remoteRootKey = UIntPtr.Zero;
                }
            }

            if (_apiError != 0)
            {
                // A failed open leaves no handle behind, so the next query opens again.
                _key = UIntPtr.Zero;
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Resets _key to zero so that the next query reopens the key. Predefined root handles are
        /// skipped rather than passed to RegCloseKey.
        /// </summary>
        private void CloseKey()
        {
            if (_key != UIntPtr.Zero)
            {
                if ((_key != HKEY_CLASSES_ROOT) &&
                    (_key != HKEY_CURRENT_CONFIG) &&
                    (_key != HKEY_CURRENT_USER) &&
                    (_key != HKEY_DYN_DATA) &&
                    (_key != HKEY_LOCAL_MACHINE) &&
                    (_key != HKEY_PERFORMANCE_DATA) &&
                    (_key != HKEY_USERS))
                {
                    RegCloseKey(_key);
                }
                _key = UIntPtr.Zero;
            }
        }

        /// <summary>
        /// Lists immediate subkey names by enumerating index 0, then 1, 2 and so on, until
        /// RegEnumKeyEx returns nonzero, which ends at the last subkey or on any other error. A key
        /// that cannot be opened yields an empty list.
        /// </summary>
        public List<string> GetSubkeys()
        {
            List<string> subkeys = new List<string>();
            if (_key == UIntPtr.Zero && !OpenKey())
            {
                return subkeys;
            }

            // The buffer holds 256 characters. lpcbName must be reset before every call because
            // each call overwrites it with the length copied; after reading "Software" it would
            // hold 8, too small for a longer next name.
            uint lpcbName = MAX_REG_KEYNAME_SIZE + 1;
            StringBuilder lpName = new StringBuilder((int)lpcbName);
            long lastWriteTime;
            _apiError = RegEnumKeyEx(_key, 0, lpName, ref lpcbName, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out lastWriteTime);

            // Index 0 was read above, so the loop continues from 1.
            uint index = 1;
            while (_apiError == 0)
            {
                subkeys.Add(lpName.ToString());
                lpcbName = MAX_REG_KEYNAME_SIZE + 1;
                _apiError = RegEnumKeyEx(_key, index, lpName, ref lpcbName, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out lastWriteTime);
                index++;
            }

            // Releasing the handle means the next query opens the key afresh.
            CloseKey();
            return subkeys;
        }

        /// <summary>
        /// Sets hasSubkeys from whether index 0 enumerates and returns the Win32 result. That
        /// result is 0 when a subkey exists, the enumeration error when none does (for example, no
        /// more items for an empty key), or the open error when the key cannot be opened.
        /// </summary>
        public int HasSubkeys(out bool hasSubkeys)
        {
            if (_key == UIntPtr.Zero && !OpenKey())
            {
                hasSubkeys = false;
                return _apiError;
            }

            uint lpcbName = MAX_REG_KEYNAME_SIZE + 1;
            StringBuilder lpName = new StringBuilder((int)lpcbName);
            long lastWriteTime;
            _apiError = RegEnumKeyEx(_key, 0, lpName, ref lpcbName, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out lastWriteTime);

            if (_apiError == 0)
            {
                hasSubkeys = true;
            }
            else
            {
                hasSubkeys = false;
            }
            CloseKey();
            return _apiError;
        }

        /// <summary>
        /// Gives the handle of the hive in rootKey: the predefined handle locally, the connected
        /// hive on a remote computer (the caller closes it through CloseRoot). Returns the Win32
        /// result of the connection.
        /// </summary>
        private int OpenRoot(out nuint rootKey)
        {
            // A local hive needs no open: the predefined handle is used as it is.
            rootKey = _hive;
            if (string.IsNullOrEmpty(_remoteComputer))
            {
                return 0;
            }
            return RegConnectRegistry(_remoteComputer, _hive, out rootKey);
        }

        /// <summary>
        /// Closes a connected remote hive; predefined local handles stay open.
        /// </summary>
        private void CloseRoot(nuint rootKey)
        {
            // Comparing with _hive tells a connected remote root apart from the local predefined
            // handle, which must stay open.
            if ((rootKey != UIntPtr.Zero) && (rootKey != _hive))
            {
                RegCloseKey(rootKey);
            }
        }

        /// <summary>
        /// Renames this key (the last element of its path) to newName, keeping its subkeys and
        /// values. A failure is logged with the key's path and the system's error text.
        /// </summary>
        public bool Rename(string newName)
        {
            nuint rootKey;
            _apiError = OpenRoot(out rootKey);
            if (_apiError == 0)
            {
                nuint key;
                // Write access to the key itself is requested for the rename.
                _apiError = RegOpenKeyEx(rootKey, _subPath, 0, RegSAM.KeyWrite, out key);
                if (_apiError == 0)
                {
                    // With no subkey name the key the handle refers to is the one renamed.
                    _apiError = RegRenameKey(key, null, newName);
                    // The key handle is closed before the root it was opened from.
                    RegCloseKey(key);
                }
                CloseRoot(rootKey);
            }

            // _apiError at this point holds the first failing step among connecting, opening and
            // renaming, so each of these failures is logged with the key's path.
            if (_apiError != 0)
            {
                App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.RenameFailed_2var, new string[] { Location, new Win32Exception(_apiError).Message }));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes this key with all its subkeys and values. Returns 0 or the Win32 error, which
        /// is also logged. A hive (no subpath) is never emptied: that returns access denied.
        /// </summary>
        public int Delete()
        {
            if (string.IsNullOrEmpty(_subPath))
            {
                return (int)WinAPI.NativeConstants.Win32ErrorCodes.ERROR_ACCESS_DENIED;
            }

            nuint rootKey;
            _apiError = OpenRoot(out rootKey);
            if (_apiError == 0)
            {
                // Given a subkey name, RegDeleteTree removes that key itself along with its tree.
                _apiError = RegDeleteTree(rootKey, _subPath);
                CloseRoot(rootKey);
            }

            if (_apiError != 0)
            {
                App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.DeleteFailed_2var, new string[] { Location, new Win32Exception(_apiError).Message }));
            }
            return _apiError;
        }

        /// <summary>
        /// Creates the subkey name below this key. Returns 0 or the Win32 error (also logged).
        /// When a key of that name exists already it is only opened, which still returns 0 and
        /// sets disposition to OpenedExistingKey.
        /// </summary>
        internal int CreateSubkey(string name, ref RegResult disposition)
        {
            // For example, a _subPath of "SOFTWARE\X" with the name "New" gives "SOFTWARE\X\New",
            // and on a hive root the result is just "New".
            string newSubPath = string.IsNullOrEmpty(_subPath) ? name : _subPath + "\\" + name;

            nuint rootKey;
            _apiError = OpenRoot(out rootKey);
            if (_apiError == 0)
            {
                nuint newKey;
                // NonVolatile keeps the key across restarts. The returned handle is closed at
                // once, because the caller only needs the key to exist and the disposition.
                _apiError = RegCreateKeyEx(rootKey, newSubPath, 0, null, RegOption.NonVolatile, RegSAM.Read, null, out newKey, out disposition);
                if (_apiError == 0)
                {
                    RegCloseKey(newKey);
                }
                CloseRoot(rootKey);
            }

            if (_apiError != 0)
            {
                // The logged path names the subkey that failed, not this key.
                App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.CreateFailed_2var, new string[] { Location + "\\" + name, new Win32Exception(_apiError).Message }));
            }
            return _apiError;
        }

        /// <summary>
        /// The key's path as the log shows it: "HKLM\SOFTWARE\X", with "\\PC\" before it for a
        /// remote computer.
        /// </summary>
        private string Location
        {
            get
            {
                string location = string.IsNullOrEmpty(_subPath) ? _hiveName : _hiveName + "\\" + _subPath;
                if (!string.IsNullOrEmpty(_remoteComputer))
                {
                    // TrimStart lets "PC" and "\\PC" both give a location such as
                    // "\\PC\HKLM\SOFTWARE".
                    location = "\\\\" + _remoteComputer.TrimStart('\\') + "\\" + location;
                }
                return location;
            }
        }

        /// <summary>
        /// Returns the short form set by the constructor, such as "HKCU" for "HKEY_CURRENT_USER".
        /// </summary>
        public string HiveName
        {
            get
            {
                return _hiveName;
            }
        }

        #region Registry enums

        /// <summary>
        /// These mirror the Win32 REG_OPTION values passed as dwOptions to RegCreateKeyEx.
        /// </summary>
        [Flags]
        internal enum RegOption
        {
            BackupRestore = 4,
            CreateLink = 2,
            NonVolatile = 0,
            OpenLink = 8,
            Volatile = 1
        }

        /// <summary>
        /// RegCreateKeyEx reports through this value whether it made a new key or opened one that
        /// already existed.
        /// </summary>
        internal enum RegResult
        {
            CreatedNewKey = 1,
            OpenedExistingKey = 2
        }

        /// <summary>
        /// These are Win32 registry access masks. Read, Execute and KeyRead share one value, and
        /// Write shares one with KeyWrite.
        /// </summary>
        [Flags]
        internal enum RegSAM
        {
            AllAccess = 0xf003f,
            CreateLink = 0x20,
            CreateSubKey = 4,
            Execute = 0x20019,
            EnumerateSubKeys = 8,
            Notify = 0x10,
            QueryValue = 1,
            Read = 0x20019,
            SetValue = 2,
            Write = 0x20006,
            WOW64_Res = 0x300,
            /// <summary>
            /// The WOW64 flags choose the 32-bit or 64-bit registry view when combined with another
            /// access mask.
            /// </summary>
            WOW64_32Key = 0x200,
            WOW64_64Key = 0x100,
            KeyRead = 0x20019,       // (STANDARD_RIGHTS_READ | KEY_QUERY_VALUE | KEY_ENUMERATE_SUB_KEYS | KEY_NOTIFY) & (~SYNCHRONIZE),
            KeyWrite = 0x20006,      // (STANDARD_RIGHTS_WRITE | KEY_SET_VALUE | KEY_CREATE_SUB_KEY) & (~SYNCHRONIZE),
            KeyAllAccess = 0x2003f,

            ReadControl = 0x20000,
        }

        /// <summary>
        /// Sequential layout matches the native structure field by field; nLength would have to
        /// hold the structure's size if an instance were passed instead of null.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal class SECURITY_ATTRIBUTES
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public int bInheritHandle;
        }

        #endregion
    }
}
