/*
 * Builds the fixed top of the explorer tree: a computer node at level 1 whose children are one
 * node per object kind, and those level-2 nodes whose children come from each kind's own root
 * enumeration. Children are built on first read and cached in the inherited _children list, so
 * enumeration runs only once per node. A failure to list services is logged and marks the node
 * access denied instead of being passed on.
 */
using SetACL_Studio.Resources;
using System;
using System.Collections.Generic;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class VirtualObject : ObjectBase
    {
        /// <summary>
        /// A container without a counterpart in the system: a computer (level 1) or one of the
        /// object kinds below it (level 2). Its name is its path; it is a root, so it is never
        /// renamed or deleted.
        /// </summary>
        public VirtualObject(int treeLevel, string remoteComputer, string name, ObjectTypes objectType, IconTypes iconType)
            : base(remoteComputer, name, iconType, objectType, true, true)
        {
            // The level, not the object type alone, decides which branch of Children runs.
            this.TreeLevel = treeLevel;
        }

        #region Properties

        public override string Name
        {
            get
            {
                // Reports the path as the display name.
                return this.Path;
            }
        }

        public int TreeLevel { get; private set; }

        #endregion

        #region Methods

        public override List<ObjectBase> Children
        {
            get
            {
                // Built on first read; later reads return the same list without enumerating again.
                if( _children != null)
                {
                    return _children;
                }

                // The list is stored before any branch runs, so if a branch throws, later reads
                // return the list as it then stands instead of retrying.
                _children = new List<ObjectBase>();

                // standard roots
                if( TreeLevel == 1)
                {
                    // Each level-2 node carries the same remote computer as this node, so its own
                    // roots are enumerated on that machine.
                    _children.Add( new VirtualObject(2, RemoteComputer, Strings.SystemExplorerTreeView_Node_FileSystem, ObjectTypes.Filesystem, IconTypes.FileSystem));
                    _children.Add( new VirtualObject(2, RemoteComputer, Strings.SystemExplorerTreeView_Node_Registry, ObjectTypes.Registry, IconTypes.Registry));
                    _children.Add( new VirtualObject(2, RemoteComputer, Strings.SystemExplorerTreeView_Node_Services, ObjectTypes.Services, IconTypes.Service));
                    _children.Add( new VirtualObject(2, RemoteComputer, Strings.SystemExplorerTreeView_Node_Printers, ObjectTypes.Printers, IconTypes.Printer));
                    _children.Add( new VirtualObject(2, RemoteComputer, Strings.SystemExplorerTreeView_Node_Shares, ObjectTypes.Shares, IconTypes.Share));
                    _children.Add( new VirtualObject(2, RemoteComputer, Strings.SystemExplorerTreeView_Node_WMI, ObjectTypes.WMI, IconTypes.WMI));
                }
                else if( TreeLevel == 2 && ObjectType == ObjectTypes.Filesystem)
                {
                    _children.AddRange( FileSystemObject.GetRootObjects(RemoteComputer));
                }
                else if( TreeLevel == 2 && ObjectType == ObjectTypes.Registry)
                {
                    _children.AddRange( RegistryObject.GetRootObjects(RemoteComputer));
                }
                else if( TreeLevel == 2 && ObjectType == ObjectTypes.Services)
                {
                    // Only services are guarded here; exceptions from the other enumerations reach
                    // the caller.
                    try
                    {
                        _children.AddRange(ServiceObject.GetRootObjects(RemoteComputer));
                    }
                    catch (System.InvalidOperationException e)
                    {
                        // User has no permission to enumerate services, log it but don't show a MessageBox
                        IsAccessDenied = true;

                        App.Messenger.NotifyColleagues(Resources.Constants.MessageIds.LogMessage, new SetACL_Studio.Models.LogItem(SetACL_Studio.Models.LogSeverities.Info, SetACL_Studio.Models.EventIDs.InsufficientPermissionsAtPathWithDetails_2var, Path, e.Message));
                    }
                }
                else if( TreeLevel == 2 && ObjectType == ObjectTypes.Printers)
                {
                    _children.AddRange( PrinterObject.GetRootObjects(RemoteComputer));
                }
                else if( TreeLevel == 2 && ObjectType == ObjectTypes.Shares)
                {
                    _children.AddRange( ShareObject.GetRootObjects(RemoteComputer));
                }
                else if( TreeLevel == 2 && ObjectType == ObjectTypes.WMI)
                {
                    _children.AddRange( WMIObject.GetRootObjects(RemoteComputer));
                }
                else 
                {
                    // Reached for a level other than 1 or 2, or a level-2 node with an unlisted
                    // object type.
                    throw new System.InvalidOperationException(String.Format("Illegal combination of TreeLevel ({0}) and ObjectType ({1}).", TreeLevel, ObjectType));
                }

                return _children;
            }
        }
        #endregion
    }
}
