/*
 * Entry points of the explorer tree: the level-1 node of a computer (local or remote by name) and
 * the privileges the process needs to read and change security descriptors on a computer
 * (backup, restore, security, take ownership), enabled in the process token through advapi32.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    static class SystemExplorer
    {
        private const uint TOKEN_ADJUST_PRIVILEGES = 0x20;
        private const uint TOKEN_QUERY = 0x8;
        private const uint SE_PRIVILEGE_ENABLED = 0x2;
        private const int ERROR_NOT_ALL_ASSIGNED = 1300;

        /// <summary>
        /// The privileges enabled by EnablePrivileges.
        /// </summary>
        private static readonly string[] _privileges = { "SeBackupPrivilege", "SeRestorePrivilege", "SeSecurityPrivilege", "SeTakeOwnershipPrivilege" };

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID
        {
            public uint LowPart;
            public int HighPart;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct LUID_AND_ATTRIBUTES
        {
            public LUID Luid;
            public uint Attributes;
        }

        /// <summary>
        /// Room for the four privileges of _privileges.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct TOKEN_PRIVILEGES
        {
            public uint PrivilegeCount;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
            public LUID_AND_ATTRIBUTES[] Privileges;
        }

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr hObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr processHandle, uint desiredAccess, out IntPtr tokenHandle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool LookupPrivilegeValue(string lpSystemName, string lpName, out LUID lpLuid);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool AdjustTokenPrivileges(IntPtr tokenHandle, bool disableAllPrivileges, ref TOKEN_PRIVILEGES newState, uint bufferLength, IntPtr previousState, IntPtr returnLength);

        /// <summary>
        /// The level-1 node of a computer: "Local Computer" for null or empty, otherwise named by
        /// remoteComputer as given (the name the explorer saves and matches). With
        /// enablePrivileges the privileges are enabled first. Null, logged as computer not
        /// found, when the name does not resolve.
        /// </summary>
        public static VirtualObject NewComputerNode(string remoteComputer, bool enablePrivileges)
        {
            if (enablePrivileges)
            {
                EnablePrivileges(remoteComputer);
            }

            if (String.IsNullOrEmpty(remoteComputer))
            {
                return new VirtualObject(1, String.Empty, Strings.SystemExplorerTreeView_Node_ComputerLocal, ObjectTypes.Virtual, IconTypes.Computer);
            }

            if (!Resolves(remoteComputer))
            {
                return null;
            }

            return new VirtualObject(1, remoteComputer, remoteComputer, ObjectTypes.Virtual, IconTypes.Computer_Network);
        }

        /// <summary>
        /// Whether the computer's name resolves to an address; if not, that is logged as computer
        /// not found.
        /// </summary>
        private static bool Resolves(string computer)
        {
            try
            {
                // Leading backslashes ("\\PC") are not part of the host name.
                Dns.GetHostAddresses(computer.TrimStart('\\'));
                return true;
            }
            catch (Exception ex) when (ex is SocketException || ex is ArgumentException)
            {
                App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.ComputerNotFound_2var, new string[] { computer, ex.Message }));
                return false;
            }
        }

        /// <summary>
        /// Enables the backup, restore, security and take-ownership privileges in the token of
        /// this process, their ids looked up on computer (the local computer for null or empty).
        /// Returns false when the token could not be adjusted, in particular when the computer
        /// could not be reached for the lookup. Any privilege left disabled (the user does not
        /// hold it) is logged; the program then goes on without it.
        /// </summary>
        public static bool EnablePrivileges(string computer)
        {
            bool isRemote = !String.IsNullOrEmpty(computer);
            int error = 0;
            bool adjusted = false;
            IntPtr token = IntPtr.Zero;

            TOKEN_PRIVILEGES tokenPrivileges = new TOKEN_PRIVILEGES();
            tokenPrivileges.PrivilegeCount = (uint)_privileges.Length;
            tokenPrivileges.Privileges = new LUID_AND_ATTRIBUTES[_privileges.Length];

            for (int i = 0; i < _privileges.Length; i++)
            {
                if (!LookupPrivilegeValue(isRemote ? computer : null, _privileges[i], out tokenPrivileges.Privileges[i].Luid))
                {
                    error = Marshal.GetLastWin32Error();
                    break;
                }
                tokenPrivileges.Privileges[i].Attributes = SE_PRIVILEGE_ENABLED;
            }

            if (error == 0)
            {
                if (OpenProcessToken(GetCurrentProcess(), TOKEN_ADJUST_PRIVILEGES | TOKEN_QUERY, out token))
                {
                    // Success of the call does not mean every privilege was enabled: that is told
                    // by the last error ERROR_NOT_ALL_ASSIGNED.
                    adjusted = AdjustTokenPrivileges(token, false, ref tokenPrivileges, 0, IntPtr.Zero, IntPtr.Zero);
                    error = Marshal.GetLastWin32Error();
                    CloseHandle(token);
                }
                else
                {
                    error = Marshal.GetLastWin32Error();
                }
            }

            if (!adjusted || error == ERROR_NOT_ALL_ASSIGNED)
            {
                string errorText = new Win32Exception(error).Message;
                if (isRemote)
                {
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.EnablingBackupPrivilegeFailedRemote_2var, new string[] { computer, errorText }));
                }
                else
                {
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.EnablingBackupPrivilegeFailedLocal_1var, new string[] { errorText }));
                }
            }

            return adjusted;
        }
    }
}
