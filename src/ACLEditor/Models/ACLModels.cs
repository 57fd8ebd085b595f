using System;
using System.Windows;

namespace SetACL_Studio.ACLEditor.Models
{
    /// <summary>
    /// Specifies the state of an ACE regarding inheritance.
    /// </summary>
    public enum InheritedStates
    {
        /// <summary>
        /// Used to show an ACE as explicit, inherited, or added while inherited ones were present.
        /// </summary>
        NotInherited,
        Inherited,
        PseudoInherited     // e.g SYSTEM has inherited permissions but is owner, so ACEs were added
    }

    /// <summary>
    /// Specifies the type of an ACE.
    /// </summary>
    public enum ACETypes
    {
        Undefined,
        Allow,
        Deny,
        AuditSuccess,
        AuditFailure
    }

    /// <summary>
    /// The propagation of the current ACE.
    /// Has to be flags to query inheritance for compactification of ACL as display string.
    /// </summary>
    [Flags]
    public enum Propagation
    {
        /// <summary>
        /// Bit values let several flags be tested together, e.g. ContainerInherit | ObjectInherit
        /// is 12.
        /// </summary>
        Undefined = 0,
        NoPropagation = 1,
        InheritOnly = 2,
        ContainerInherit = 4,
        ObjectInherit = 8
    }

    /// <summary>
    /// Levels of detail when displaying ACE permissions
    /// </summary>
    public enum LevelOfDetail
    {
        Normal,
        Detailed,
        Verbose,
    }

    /// <summary>
    /// Total effective ACE permission status.
    /// </summary>
    public enum PermissionPercentages
    {
        /// <summary>
        /// Five steps of effective permission display, each a quarter of full access.
        /// </summary>
        Zero,
        TwentyFive,
        Fifty,
        SeventyFive,
        Hundred
    }

    /// <summary>
    /// Outcome of reading or writing a security descriptor; Unchanged means no write was needed.
    /// </summary>
    public enum ACLReturnCodes
    {
        Success,
        VirtualObject,
        ObjectUnavailable,
        AccessDenied,
        WMINoAdmin,
        Error,
        Unchanged
    }

    /// <summary>
    /// Security descriptor components analogous to <see cref="SetACLCOMLibrary.ISetACLObject.Read(SetACLCOMLibrary.SDINFO)"/>
    /// </summary>
    [Flags]
    public enum SDComponents
    {
        /// <summary>
        /// Bit values equal the SDINFO values of the COM library, so a cast between the two keeps
        /// meaning: DACL | Owner is 5 in both.
        /// </summary>
        Empty = 0,
        DACL = 1,
        SACL = 2,
        Owner = 4,
        PrimaryGroup = 8
    }

    /// <summary>
    /// Defines which type of ACL is supposed to be read. Currently only used for printer
    /// objects which have both DACL and SACL.
    /// </summary>
    public enum ACLType
    {
        DACL,
        SACL
    }

    /// <summary>
    /// The library operations; a failed one is logged by name, with its object.
    /// </summary>
    public enum SetACLRunModes
    {
        list,       
        storeSD,
        backupSD,
        restoreSD,
        resetChildACLs,
        resetChildOwners,
    }
}
