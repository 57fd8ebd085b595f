namespace SetACL_Studio.Models
{    
    /// <summary>
    /// Defines the possible log event types.
    /// </summary>
    public enum EventIDs
    {
        /// <summary>
        /// Suffix _Nvar gives how many values the message for the event takes.
        /// </summary>
        Uninitialized,
        ComputerNotFound_1var,
        ComputerNotFound_2var,
        EnablingBackupPrivilegeFailedLocal_1var,
        EnablingBackupPrivilegeFailedRemote_2var,
        InsufficientPermissionsAtPath_1var,
        InsufficientPermissionsAtPathWithDetails_2var,
        NetShareEnum_2var,
        RemoteRegistryNotAccessible_1var,
        RemoteRegistryNotAccessible_2var,
        UnintentionallyCreatedRegKey_1var,
        UnknownExceptionAtPath_2var,
        UnknownExceptionWithMessage_2var,
        PrintServerError_2var,
        SetACLError_1var,
        PathUnavailable_2var,
        SetACLRunFailed_3var,
        SetACLRunFailedRegistryBadNetpath_3var,
        InternalError_1var,
        RunAsAdminError_1var,
        UpdateFailed_2var,
        RenameFailed_2var,
        CreateFailed_2var,
        DeleteFailed_2var
    }


    /// <summary>
    /// Enumerates the different priorities for log entries.
    /// </summary>
    /// 
    /// The numbers are very important:
    /// <list type="bullet">
    ///                     <item>the order must not be changed because of arithmetic operators that use their order!</item>
    /// </list>   
    public enum LogSeverities
    {
        /// <summary>
        /// Order is compared arithmetically: an entry is logged when its severity is at or above
        /// the set level, so None above Error turns all logging off.
        /// </summary>
        Debug,     // debugging purposes, not supposed to be displayed to users
        Verbose,   // even more information than "Standard"
        Info,      // standard
        Warning,   // some warning to more attentive users
        Error,     // serious warning that some parts of the program are out of service, program is still running
        None       // no visibility, switches off logging
    }
}
