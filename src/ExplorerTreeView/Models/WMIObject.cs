/*
 * WMI namespaces in the explorer tree, read through System.Management. The root is the namespace
 * "root" of the computer; the children of a namespace are its sub-namespaces (instances of
 * __NAMESPACE). Path is like "root\cimv2" and FullPath adds "\\PC\" for a remote computer. A
 * namespace that cannot be read is marked access denied or unavailable, and the reason is logged.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.InteropServices;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class WMIObject : ObjectBase
    {
        /// <summary>
        /// E_ACCESSDENIED, as DCOM reports a refused connection.
        /// </summary>
        private const int E_ACCESSDENIED = unchecked((int)0x80070005);

        public WMIObject(String remoteComputer, String path, bool isRoot)
            : base(remoteComputer, path, IconTypes.WMI, ObjectTypes.WMI, true, isRoot)
        {
        }

        /// <summary>
        /// The last element of the path: "cimv2" for "root\cimv2".
        /// </summary>
        public override String Name
        {
            get
            {
                return FileSystemHelpers.GetLastPathElement(this.Path);
            }
        }

        /// <summary>
        /// The sub-namespaces, read on first access and kept until DeleteChildren.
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

                // "\\.\root" on the local computer, "\\PC\root" on a remote one.
                string computer = String.IsNullOrEmpty(RemoteComputer) ? "." : RemoteComputer.TrimStart('\\');
                ManagementScope scope = new ManagementScope(@"\\" + computer + @"\" + this.Path);

                try
                {
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new SelectQuery("__NAMESPACE")))
                    using (ManagementObjectCollection namespaces = searcher.Get())
                    {
                        foreach (ManagementBaseObject subNamespace in namespaces)
                        {
                            using (subNamespace)
                            {
                                children.Add(new WMIObject(RemoteComputer, this.Path + "\\" + (string)subNamespace["Name"], false));
                            }
                        }
                    }
                }
                catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.AccessDenied)
                {
                    SetAccessDenied(ex.Message);
                }
                catch (UnauthorizedAccessException ex)
                {
                    SetAccessDenied(ex.Message);
                }
                catch (COMException ex) when (ex.ErrorCode == E_ACCESSDENIED)
                {
                    SetAccessDenied(ex.Message);
                }
                catch (Exception ex) when (ex is ManagementException || ex is COMException)
                {
                    // For example "The RPC server is unavailable" (0x800706BA) or an invalid
                    // namespace.
                    IsUnavailable = true;
                    RaiseIsUnavailableChangedEvent();
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.PathUnavailable_2var, new string[] { FullPath, "0x" + ((ex is ManagementException) ? (int)((ManagementException)ex).ErrorCode : ex.HResult).ToString("X8") + " (" + ex.Message + ")" }));
                }

                _children = children;
                return _children;
            }
        }

        /// <summary>
        /// Marks the namespace as access denied and logs it.
        /// </summary>
        private void SetAccessDenied(string details)
        {
            IsAccessDenied = true;
            App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.InsufficientPermissionsAtPathWithDetails_2var, new string[] { FullPath, details }));
        }

        /// <summary>
        /// The namespace "root" of the computer.
        /// </summary>
        public static List<ObjectBase> GetRootObjects(String remoteComputer)
        {
            List<ObjectBase> rootObjects = new List<ObjectBase>();
            rootObjects.Add(new WMIObject(remoteComputer, "root", true));
            return rootObjects;
        }
    }
}
