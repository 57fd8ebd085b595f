using System;

namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// Specifies the locations in which to search for objects to retrieve.
    /// You can specify a combination of flags by using the binary OR operator to concatenate them.
    /// </summary>
    [Flags]
    public enum Locations
    {
        /// <summary>
        /// No location. Nothing is searched.
        /// </summary>
        None = 0,

        /// <summary>
        /// Search the computer containing the user.
        /// If this flag is specified, objects of type Users and Groups are handled as if they were types BuiltInGroups or WellKnownPrincipals.
        /// </summary>
        LocalComputer = 0x0001,

        /// <summary>
        /// Search the domain to which the computer is currently joined.
        /// </summary>
        JoinedDomain = 0x0002,

        /// <summary>
        /// Search the enterprise domain.
        /// </summary>
        EnterpriseDomain = 0x0004,


        /// <summary>
        /// Search the global catalog. A global catalog enables users and applications to find objects in an Active Directory domain tree, based on one or more of the object's attributes.
        /// </summary>
        GlobalCatalog = 0x0008,

        /// <summary>
        /// Search the external enterprise domain.
        /// </summary>
        ExternalDomain = 0x0010,

        /// <summary>
        /// Search the workgroup.
        /// </summary>
        Workgroup = 0x0020,

        /// <summary>
        /// Allow the user to enter an arbitrary name. If this flag is specified, the Text column displays the name entered by the user. The scope-specific column is blank.
        /// </summary>
        UserEntered = 0x0040,

        /// <summary>
        /// Search all.
        /// </summary>
        All = 0x7F
    }
}
