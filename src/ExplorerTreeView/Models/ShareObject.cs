/*
 * Network shares of a computer as root leaves of the explorer tree, enumerated through
 * netapi32's NetShareEnum. The path of a share is its name; FullPath adds "\\PC\" for a remote
 * computer. The enumeration is also used for the administrative disk shares of FileSystemObject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class ShareObject : ObjectBase
    {
        private const int MAX_PREFERRED_LENGTH = -1;
        private const int ERROR_MORE_DATA = 234;
        private const uint STYPE_SPECIAL = 0x80000000;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
        private static extern int NetShareEnum(string serverName, int level, out IntPtr bufPtr, int prefMaxLen, out int entriesRead, out int totalEntries, ref int resumeHandle);

        [DllImport("netapi32.dll")]
        private static extern int NetApiBufferFree(IntPtr buffer);

        public ShareObject(String remoteComputer, String shareName)
            : base(remoteComputer, shareName, IconTypes.Share, ObjectTypes.Shares, false, true)
        {
        }

        public override String Name
        {
            get
            {
                return this.Path;
            }
        }

        /// <summary>
        /// The computer's shares. The special shares (IPC$, ADMIN$, C$ ...) are left out: Windows
        /// keeps their security to itself. A failed enumeration is logged and gives an empty
        /// list.
        /// </summary>
        public static List<ObjectBase> GetRootObjects(String remoteComputer)
        {
            List<ObjectBase> rootObjects = new List<ObjectBase>();
            List<SHARE_INFO_1> shares = new List<SHARE_INFO_1>();

            int result = EnumShares(remoteComputer, shares);
            if (result != 0)
            {
                string computer = String.IsNullOrEmpty(remoteComputer) ? Environment.MachineName : remoteComputer;
                App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.NetShareEnum_2var, new string[] { computer, new Win32Exception(result).Message }));
                return rootObjects;
            }

            foreach (SHARE_INFO_1 share in shares)
            {
                if ((share.shi1_type & STYPE_SPECIAL) == 0)
                {
                    rootObjects.Add(new ShareObject(remoteComputer, share.shi1_netname));
                }
            }
            return rootObjects;
        }

        /// <summary>
        /// Adds the shares of computer (local for null or empty) to shares (level 1: name, type,
        /// remark). Returns 0 or the error of NetShareEnum.
        /// </summary>
        internal static int EnumShares(String computer, List<SHARE_INFO_1> shares)
        {
            int resumeHandle = 0;
            int result;
            do
            {
                IntPtr buffer;
                int entriesRead;
                int totalEntries;
                result = NetShareEnum(String.IsNullOrEmpty(computer) ? null : computer, 1, out buffer, MAX_PREFERRED_LENGTH, out entriesRead, out totalEntries, ref resumeHandle);
                if ((result == 0 || result == ERROR_MORE_DATA) && buffer != IntPtr.Zero)
                {
                    int size = Marshal.SizeOf(typeof(SHARE_INFO_1));
                    for (int i = 0; i < entriesRead; i++)
                    {
                        shares.Add((SHARE_INFO_1)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + (long)i * size), typeof(SHARE_INFO_1)));
                    }
                }
                if (buffer != IntPtr.Zero)
                {
                    NetApiBufferFree(buffer);
                }
            }
            while (result == ERROR_MORE_DATA);

            return result;
        }
    }
}
