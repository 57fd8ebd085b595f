using System.Runtime.InteropServices;

namespace SetACLCOMLibrary
{
    /// <summary>
    /// Mirrors the SetACL enum type 'RECURSION'. This enum controls how the
    /// operation specified through a SetACL batch file command is applied
    /// recursively to child objects relative to the specified file/folder or 
    /// registry key.
    /// </summary>
    [TypeIdentifier("00d4dcd3-02b9-4a71-ab61-2283504620c8", "SetACLCOMLibrary.RECURSION")]
    public enum RECURSION
    {
        /// <summary>
        /// This flag prevents recursion and applies the specified operation only to the object specified in the object path.
        /// </summary>
        RECURSE_NO = 0x1,

        /// <summary>
        /// This flag causes the specified operation to be applied to the current container and to all subcontainers, but not to non-container objects (i.e. child files or registry values, in case of file system objects or registry keys).
        /// </summary>
        RECURSE_CONT = 0x2,

        /// <summary>
        /// This flag causes the specified operation to be applied only to non-container objects (e.g. to child files or registry values).
        /// </summary>
        RECURSE_OBJ = 0x4,

        /// <summary>
        /// This flag causes the specified operation to be applied to all child objects, i.e. to both child containers as well as to non-container objects and as such represents a combination of RECURSE_CONT and RECURSE_OBJ.
        /// </summary>
        RECURSE_CONT_OBJ = 0x6
    }

    /// <summary>
    /// Mirrors the SetACL enum type 'INHERITANCE'. This enum controls the 
    /// inheritance flags when adding an ACE through a SetACL batch file command (i.e. when using the -ace parameter).
    /// </summary>
    [TypeIdentifier("00d4dcd3-02b9-4a71-ab61-2283504620c8", "SetACLCOMLibrary.INHERITANCE")]
    public enum INHERITANCE
    {
        /// <summary>
        /// Place the ACE in the ACL unchanged, i.e. if the ACE does not exist it does NOT get the inherited flag. If the ACE already exists the inheritance traits of the existing ACE are preserved.
        /// </summary>
        INHPARNOCHANGE = 0x0,

        /// <summary>
        /// Guarantee that the ACE gets the inherited flag (however only if the parent object is receiving inherited ACEs in general). If the ACE already exists but does not have the inherited flag set, the flag gets set.
        /// </summary>
        INHPARYES = 0x1,

        /// <summary>
        /// Places the ACE with the inherited flag only where the parent propagates; distinct bit
        /// from INHPARYES and INHPARNOCOPY so the values can be combined.
        /// </summary>
        INHPARCOPY = 0x2,

        /// <summary>
        /// Guarantee that the ACE does not have the inherited flag (i.e. make it an explicit ACE). If the ACE already exists and has the inherited flag set, it gets cleared.
        /// </summary>
        INHPARNOCOPY = 0x4
    }

    /// <summary>
    /// Mirrors the SetACL enum type 'ACCESS_MODE'. This enum defines the type 
    /// of operation specified through a SetACL batch file command is applied, 
    /// i.e. whether the action specified through the 'modifier' parameter is 
    /// granted or denied.
    /// </summary>
    [TypeIdentifier("00d4dcd3-02b9-4a71-ab61-2283504620c8", "SetACLCOMLibrary.ACCESS_MODE")]
    public enum ACCESS_MODE
    {
        /// <summary>
        /// Grant the specified access rights.
        /// </summary>
        GRANT_ACCESS = 1,

        /// <summary>
        /// Set the specified access rights (both for audit and access control entries).
        /// </summary>
        SET_ACCESS,

        /// <summary>
        /// Deny the specified access rights.
        /// </summary>
        DENY_ACCESS,

        /// <summary>
        /// Revoke the specified access rights. A matching ACE (access or audit control entry) must exist for this operation to have any effect.
        /// </summary>
        REVOKE_ACCESS,

        /// <summary>
        /// Set auditing of successful actions using the specified access rights.
        /// </summary>
        SET_AUDIT_SUCCESS,

        /// <summary>
        /// Set auditing of failed actions using the specified access rights.
        /// </summary>
        SET_AUDIT_FAILURE
    }

    /// <summary>
    /// Mirrors the SetACL enum type 'LISTNAMES'. This enum controls the names
    /// that are listed for access control entries (ACE) when the 'list' or 
    /// 'check' commands are used.
    /// </summary>
    [TypeIdentifier("00d4dcd3-02b9-4a71-ab61-2283504620c8", "SetACLCOMLibrary.LISTNAMES")]
    public enum LISTNAMES
    {
        /// <summary>
        /// List names of security principals.
        /// </summary>
        LIST_NAME = 0x1,

        /// <summary>
        /// List the SIDs of security principals.
        /// </summary>
        LIST_SID = 0x2,

        /// <summary>
        /// List both the name and the SID of security principals.
        /// </summary>
        LIST_NAME_SID = 0x3
    }

    /// <summary>
    /// Mirrors the SetACL enum type 'SDINFO'. This enum controls the access
    /// control list (ACL) types to be set. DACL is a discretionary ACL with 
    /// access control entries (ACEs) controlling access, while SACLs are system 
    /// ACLs with access control entries (ACEs) controlling auditing and 
    /// diagnostic settings.
    /// </summary>
    [TypeIdentifier("00d4dcd3-02b9-4a71-ab61-2283504620c8", "SetACLCOMLibrary.SDINFO")]
    public enum SDINFO
    {
        /// <summary>
        /// The discretionary access control list (DACL) of the object.
        /// </summary>
        ACL_DACL = 0x1,

        /// <summary>
        /// The system access control list (SACL) of the object.
        /// </summary>
        ACL_SACL = 0x2,

        /// <summary>
        /// The owner of the object.
        /// </summary>
        SD_OWNER = 0x4,

        /// <summary>
        /// The primary group of the object.
        /// </summary>
        SD_GROUP = 0x8
    }

    /// <summary>
    /// Mirrors the SetACL enum type 'LISTFORMATS'. This enum controls the list 
    /// format when the 'list' command is used.
    /// </summary>
    [TypeIdentifier("00d4dcd3-02b9-4a71-ab61-2283504620c8", "SetACLCOMLibrary.LISTFORMATS")]
    public enum LISTFORMATS
    {
        /// <summary>
        /// Use the security descriptor definition language (SDDL) format to output the ACL.
        /// </summary>
        LIST_SDDL,

        /// <summary>
        /// Comma separated (CSV) list format.
        /// </summary>
        LIST_CSV,

        /// <summary>
        /// Tab separated (TSV) list format.
        /// </summary>
        LIST_TAB
    }
}
