/*
 * The security descriptor of one object of the explorer tree as the editor uses it: owner, DACL
 * and SACL read through the ACL COM library, the entries shown for the level of detail, and
 * storing, restoring and resetting the children.
 */
using System;
using System.Collections.Generic;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;

namespace SetACL_Studio.ACLEditor.Models
{
    /// <summary>
    /// Security descriptor of a <see cref="SystemExplorerObject"/>. Subscribers are told
    /// SD_Owner, ACL_Changed, SD_DACL_IsProtected and SD_SACL_IsProtected.
    /// </summary>
    public class SD : IObservable<ObservableItem>
    {
        private readonly List<IObserver<ObservableItem>> _observers = new List<IObserver<ObservableItem>>();
        private readonly SystemExplorerObject _object;
        private LevelOfDetail _levelOfDetail;
        private string _ownerName = "";
        private string _ownerSID = "";
        private ACL _dacl = new ACL();
        private ACL _sacl = new ACL();

        public SD(SystemExplorerObject obj, LevelOfDetail levelOfDetail)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }

            _object = obj;
            _levelOfDetail = levelOfDetail;
        }

        public SystemExplorerObject Object
        {
            get
            {
                return _object;
            }
        }

        public string OwnerName
        {
            get
            {
                return _ownerName;
            }
            set
            {
                _ownerName = value;
                Notify(ObservableItem.SD_Owner);
            }
        }

        public string OwnerSID
        {
            get
            {
                return _ownerSID;
            }
            set
            {
                _ownerSID = value;
                Notify(ObservableItem.SD_Owner);
            }
        }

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

        public SDComponents SDComponentsChanged { get; set; }

        public ACL GetACL(ACLType aclType)
        {
            return aclType == ACLType.SACL ? _sacl : _dacl;
        }

        public ACLReturnCodes ReadSD(ACLType aclType)
        {
            throw new NotImplementedException();
        }

        public void DisplayACLsfromRawACLs()
        {
            throw new NotImplementedException();
        }

        public ACLReturnCodes StoreSD()
        {
            throw new NotImplementedException();
        }

        public ACLReturnCodes RestoreSD(string backupFile)
        {
            throw new NotImplementedException();
        }

        public ACLReturnCodes ResetChildACLs(ACLType aclType)
        {
            throw new NotImplementedException();
        }

        public ACLReturnCodes SetOwnerRecursively()
        {
            throw new NotImplementedException();
        }

        public IDisposable Subscribe(IObserver<ObservableItem> observer)
        {
            throw new NotImplementedException();
        }

        private void Notify(ObservableItem item)
        {
        }
    }
}
