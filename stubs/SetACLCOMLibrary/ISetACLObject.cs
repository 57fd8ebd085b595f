/*
 * Stand-in for the ACL COM library (SetACLCOMLibrary), which cannot be had: the interface the
 * editor's SD model works through, and the strings one access control entry comes out as.
 */
using System.Collections.Generic;

namespace SetACLCOMLibrary
{
    /// <summary>
    /// One access control entry as strings the editor's ACE parses: trustee name and SID,
    /// permission tokens joined by "+", the type (allow, deny, audit_success, audit_fail) and the
    /// flags (container_inherit, object_inherit, inherit_only, no_propagate_inherit, inherited)
    /// joined by "+".
    /// </summary>
    public class ACEStrings
    {
        public ACEStrings(string trusteeName, string trusteeSID, string permissions, string aceType, string flags)
        {
            TrusteeName = trusteeName;
            TrusteeSID = trusteeSID;
            Permissions = permissions;
            ACEType = aceType;
            Flags = flags;
        }

        public string TrusteeName { get; private set; }
        public string TrusteeSID { get; private set; }
        public string Permissions { get; private set; }
        public string ACEType { get; private set; }
        public string Flags { get; private set; }
    }

    /// <summary>
    /// The security descriptor of one object. Methods returning int give 0 or a Win32 error code;
    /// LastErrorMessage then says what failed.
    /// </summary>
    public interface ISetACLObject
    {
        /// <summary>
        /// The object the following calls work on: its path as shown in the explorer tree
        /// (\\computer\... for remote objects) and its type number (file 1, service 2, printer 3,
        /// registry key 4, share 5, WMI namespace 11).
        /// </summary>
        void SetObject(string objectPath, int objectType);

        /// <summary>
        /// Reads the given components of the object's security descriptor.
        /// </summary>
        int Read(SDINFO sdInfo);

        string OwnerName { get; }
        string OwnerSID { get; }

        /// <summary>
        /// The ACL was read and the object has it (not a NULL DACL, a SACL present).
        /// </summary>
        bool IsACLPresent(SDINFO acl);

        bool IsACLProtected(SDINFO acl);

        /// <summary>
        /// The entries of the ACL read, in their order.
        /// </summary>
        List<ACEStrings> GetACEs(SDINFO acl);

        /// <summary>
        /// The owner to write: a SID string or an account name.
        /// </summary>
        int SetOwner(string trustee);

        /// <summary>
        /// Starts the ACL to write afresh, without entries, present (not NULL).
        /// </summary>
        void ClearACL(SDINFO acl);

        /// <summary>
        /// Adds an explicit entry to the ACL to write. trustee: SID string or account name;
        /// permissions: tokens joined by "+"; inheritance: the ACE header's inheritance flags.
        /// </summary>
        int AddACE(SDINFO acl, string trustee, string permissions, ACCESS_MODE accessMode, int inheritance);

        void SetProtection(SDINFO acl, bool isProtected);

        /// <summary>
        /// Writes the given components as set by the calls above.
        /// </summary>
        int Write(SDINFO sdInfo);

        /// <summary>
        /// Writes the whole security descriptor (owner, group, DACL and, where it can be read,
        /// SACL) with the object's path and type to a file.
        /// </summary>
        int Backup(string backupFile);

        /// <summary>
        /// Writes a security descriptor saved by Backup back to the object named in the file.
        /// </summary>
        int Restore(string backupFile);

        /// <summary>
        /// Through the subtree below the object: for ACL_DACL / ACL_SACL the children's explicit
        /// entries are removed and inheritance is turned on; for SD_OWNER the object's owner is
        /// set on them.
        /// </summary>
        int ResetChildren(SDINFO sdInfo);

        string LastErrorMessage { get; }
    }
}
