using System;

namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// Specifies the providers that can be used for the OLE DB. You can specify a combination of flags by using the binary OR operator to concatenate them.
    /// </summary>
    [Flags]
    public enum ADsPathsProviders
    {
        /// <summary>
        /// Use a default ADsPath format of LDAP.
        /// </summary>
        Default = 0x0,

        /// <summary>
        /// Use WinNT provider format for ADsPath column.
        /// </summary>
        WinNT = 0x2,

        /// <summary>
        /// Use LDAP provider format for ADsPath column.
        /// </summary>
        LDAP = 0x4,

        /// <summary>
        /// Use a LDAP-formatted ADsPath for all types of objects; however, will not generate a LDAP ADsPath for a foreign security principal if it is not on disk.
        /// </summary>
        GC = 0x8,

        /// <summary>
        /// Use the alternative provider format for ADsPath column. This format does not use CNs, but SIDs, such as LDAP://this.that.com/<SID=x123>/y123.
        /// </summary>
        SIDPath = 0x10,

        /// <summary>
        /// Use a downlevel format of BUILTIN instead of WinNT for built-in objects.
        /// Without this flag, built-in groups such as Administrators have an ADsPath of WinNT://Builtin/Administrators.
        /// If this flag is specified, built-in groups such as Administrators have an ADsPath of WinNT://computername/Administrators.
        /// </summary>
        DownlevelBuildinPath = 0x20
    }
}
