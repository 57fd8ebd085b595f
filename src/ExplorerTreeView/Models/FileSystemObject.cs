/*
 * Files and folders in the explorer tree. The roots are the local drives ("C:") or, on a remote
 * computer, its administrative disk shares ("\\PC\C$"). Path always holds the path the file
 * functions take, so it is already a UNC path for a remote computer and FullPath is Path. A
 * folder that cannot be read is marked access denied or unavailable, and the reason is logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class FileSystemObject : ObjectBase
    {
        private const uint STYPE_DISKTREE = 0;
        private const uint STYPE_SPECIAL = 0x80000000;

        public FileSystemObject(String remoteComputer, String path, IconTypes iconType, bool isContainer, bool isRoot)
            : base(remoteComputer, path, iconType, ObjectTypes.Filesystem, isContainer, isRoot)
        {
        }

        /// <summary>
        /// The last element of the path: "C:" for the drive, "C$" for a remote drive's share,
        /// "file.txt" for "C:\dir\file.txt".
        /// </summary>
        public override String Name
        {
            get
            {
                return FileSystemHelpers.GetLastPathElement(this.Path);
            }
        }

        /// <summary>
        /// Path carries the computer already ("\\PC\C$\dir"), so no prefix is added.
        /// </summary>
        public override String FullPath
        {
            get
            {
                return this.Path;
            }
        }

        /// <summary>
        /// Reads the folder like Children (marking it denied or unavailable), but keeps nothing:
        /// the first expand reads the folder as it is then, with a folder just created in it or
        /// under the new path after a rename.
        /// </summary>
        public override bool HasChildren
        {
            get
            {
                bool hasChildren = base.HasChildren;
                _children = null;
                return hasChildren;
            }
        }

        /// <summary>
        /// Folders (containers; Folder_Link for junctions and symbolic links) and files of this
        /// folder, read on first access and kept until DeleteChildren. On access denied the
        /// object is marked so and the list stays empty; on an I/O or path error it is marked
        /// unavailable.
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
                try
                {
                    // The trailing backslash makes "C:" the drive's root, not its current
                    // directory.
                    DirectoryInfo directory = new DirectoryInfo(this.Path + "\\");
                    foreach (DirectoryInfo folder in directory.EnumerateDirectories())
                    {
                        IconTypes icon = ((folder.Attributes & FileAttributes.ReparsePoint) != 0) ? IconTypes.Folder_Link : IconTypes.Folder;
                        children.Add(new FileSystemObject(RemoteComputer, this.Path + "\\" + folder.Name, icon, true, false));
                    }
                    foreach (FileInfo file in directory.EnumerateFiles())
                    {
                        children.Add(new FileSystemObject(RemoteComputer, this.Path + "\\" + file.Name, IconTypes.File, false, false));
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    IsAccessDenied = true;
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.InsufficientPermissionsAtPathWithDetails_2var, new string[] { FullPath, ex.Message }));
                }
                catch (Exception ex) when (ex is IOException || ex is System.Security.SecurityException || ex is ArgumentException)
                {
                    // For an IOException the low word of the HRESULT is the Win32 error (21: the
                    // device is not ready, 53: the network path was not found ...).
                    IsUnavailable = true;
                    RaiseIsUnavailableChangedEvent();
                    App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.PathUnavailable_2var, new string[] { FullPath, (ex.HResult & 0xFFFF) + " (" + ex.Message + ")" }));
                }

                _children = children;
                return _children;
            }
        }

        /// <summary>
        /// The local drives as "C:" with the icon of their drive type, or for a remote computer
        /// its administrative disk shares ("\\PC\C$"), all containers and roots.
        /// </summary>
        public static List<ObjectBase> GetRootObjects(String remoteComputer)
        {
            List<ObjectBase> rootObjects = new List<ObjectBase>();

            if (String.IsNullOrEmpty(remoteComputer))
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    IconTypes icon = IconTypes.Drive;
                    if (drive.DriveType == DriveType.Network)
                        icon = IconTypes.Drive_Network;
                    else if (drive.DriveType == DriveType.CDRom)
                        icon = IconTypes.Drive_CDROM;
                    else if (drive.DriveType == DriveType.Removable)
                        icon = IconTypes.Drive_Removable;

                    // "C:\" becomes "C:", the form children are appended to.
                    rootObjects.Add(new FileSystemObject(remoteComputer, drive.Name.TrimEnd('\\'), icon, true, true));
                }
                return rootObjects;
            }

            List<ShareObject.SHARE_INFO_1> shares = new List<ShareObject.SHARE_INFO_1>();
            int result = ShareObject.EnumShares(remoteComputer, shares);
            if (result != 0)
            {
                App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.NetShareEnum_2var, new string[] { remoteComputer, new System.ComponentModel.Win32Exception(result).Message }));
                return rootObjects;
            }

            string uncPrefix = @"\\" + remoteComputer.TrimStart('\\') + @"\";
            foreach (ShareObject.SHARE_INFO_1 share in shares)
            {
                // The administrative share of a drive: a special disk share named letter + "$"
                // (ADMIN$ is special too, but no drive).
                if ((share.shi1_type == (STYPE_DISKTREE | STYPE_SPECIAL)) && (share.shi1_netname.Length == 2) && Char.IsLetter(share.shi1_netname[0]) && (share.shi1_netname[1] == '$'))
                {
                    rootObjects.Add(new FileSystemObject(remoteComputer, uncPrefix + share.shi1_netname, IconTypes.Drive, true, true));
                }
            }
            return rootObjects;
        }
    }
}
