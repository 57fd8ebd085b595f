using System;
using SetACL_Studio.ExplorerTreeView.Models;
using SetACL_Studio.Helpers;

namespace SetACL_Studio.Models
{
    /// <summary>
    /// Encapsulates the properties of a single ACL object in the Tree or ListView
    /// </summary>
    public class SystemExplorerObject
    {

        //Default constructor that sets all values
        public SystemExplorerObject(ObjectTypes type, string path, string treePath, string displayName, bool isVirtual, bool isUnavailable, bool isAccessDenied, bool isContainer, SystemExplorerObject parentObject)
        {
            ObjectType = type;
            Path = path;
            TreePath = treePath;
            IsVirtual = isVirtual;
            IsUnavailable = isUnavailable;
            IsAccessDenied = isAccessDenied;
            IsContainer = isContainer;
            ParentObject = parentObject;
            
            // Null or empty displayName falls back to the last element of Path.
            if (String.IsNullOrEmpty(displayName))
            {
                this.DisplayName = FileSystemHelpers.GetLastPathElement(this.Path);
            }
            else
            {
                this.DisplayName = displayName;
            }
        }

        public ObjectTypes ObjectType { get; private set; }
        public string Path { get; private set; }

        /// <summary>
        /// TreePath is later used to restore the previously selected item once the tree is reloaded
        /// </summary>
        public string TreePath
        {
            get;
            private set;
        }

        /// <summary>
        /// If DisplayName is the empty string, the current last element of Path is inserted
        /// </summary>
        public string DisplayName { get; private set; }

        //A virtual object has no physical instance in the OS
        //Used for virtual DS objects and virtual Windows Registry keys
        public bool IsVirtual { get; private set; }

        //An unavailable object or an object the current user has no permissions for
        public bool IsUnavailable { get; private set; }
        /// <summary>
        /// Set once in the constructor; none of these flags follow later changes to the object in
        /// the OS.
        /// </summary>
        public bool IsAccessDenied { get; private set; }

        //A container is a folder instead of a files, a registry key instead of a key value etc
        public bool IsContainer { get; private set; }


        /// <summary>
        /// The parent object in the tree
        /// </summary>
        public SystemExplorerObject ParentObject { get; private set; }
    }
}
