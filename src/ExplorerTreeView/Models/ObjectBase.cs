/*
 * Base for nodes in the explorer tree. Each object holds the computer it lives on, its path, icon,
 * object type, and whether it is a container or a root. FullPath adds a UNC-style computer prefix
 * to the path. The children list is filled by subclasses and cleared by DeleteChildren. Subclasses
 * raise an availability event that listeners can subscribe to.
 */
using System;
using System.Collections.Generic;
using System.ServiceProcess;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    public abstract class ObjectBase
    {
        /// <summary>
        /// Null until a subclass fills it. HasChildren enumerates Children, so it needs a non-null
        /// list.
        /// </summary>
        protected List<ObjectBase> _children = null;

        protected ObjectBase(String remoteComputer, String path, IconTypes iconType, ObjectTypes objectType, bool isContainer, bool isRoot)
        {
            this.RemoteComputer   = remoteComputer;
            this.Path             = path;
            this.IsContainer      = isContainer;
            this.IconType         = iconType;
            this.ObjectType       = objectType;
            this.IsRootObject     = isRoot;
            this.IsAccessDenied   = false;
        }

        public ObjectTypes ObjectType { get; private set; }
        public IconTypes IconType { get; set; }
        public String RemoteComputer { get; private set; }
        public virtual String Path { get; set; }
        public abstract String Name { get; }
        public virtual String FullPath
        {
            get
            {
                String fullPath = "";
                if (!String.IsNullOrEmpty(this.RemoteComputer))
                {
                    // The two backslashes are added unless the name already begins with them.
                    // "PC1" with path "Spooler" gives "\\PC1\Spooler", "\\PC1" gives the same
                    // prefix, and a one-character name "A" gives "\\A\".
                    if ((this.RemoteComputer.Length == 1) || ((this.RemoteComputer.Length > 1) && (this.RemoteComputer.Substring(0,2) != @"\\"))) 
                        fullPath += @"\\";
                    fullPath += this.RemoteComputer + @"\";
                }
                if (!String.IsNullOrEmpty(this.Path))
                    fullPath += this.Path;
                return fullPath;
            }
        }
        public bool IsContainer { get; protected set; }

        public virtual List<ObjectBase> Children
        {
            get
            {
                return this._children;
            }
        }

        public virtual bool HasChildren
        {
            get
            {
                // Returns on the first element, so the test only checks whether the list is
                // non-empty.
                foreach (ObjectBase child in this.Children)
                    return true;
                return false;
            }
        }

        public bool IsAccessDenied { get; protected set; }

        public bool IsUnavailable { get; protected set; }

        public event Action IsUnavailableChangedEvent;
        protected virtual void RaiseIsUnavailableChangedEvent()
        {
            if (this.IsUnavailableChangedEvent != null)
            {
                // Takes no arguments, so listeners must read IsUnavailable themselves to learn the
                // new state.
                IsUnavailableChangedEvent();
            }
        }

        public void DeleteChildren()
        {
            // Returns the base getter to its initial null state until a subclass fills the list
            // again.
            this._children = null;        
        }

        public bool IsVirtual
        {
            get
            {
                // Either the type flag or the runtime type VirtualObject is enough to count as
                // virtual.
                return ((this.ObjectType == ObjectTypes.Virtual) || (this is VirtualObject));
            }
        }

        public bool IsRootObject   { get; private set; }
    }
}
