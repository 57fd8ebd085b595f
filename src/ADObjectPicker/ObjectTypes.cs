using System;


namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// Specifies the types of objects that an instance of the Object Picker dialog box allows the user to select.
    /// </summary>
    [Flags]
    public enum ObjectTypes
    {
        /// <summary>
        /// No object.
        /// </summary>
        None = 0,

        /// <summary>
        /// Select users.
        /// </summary>
        Users = 0x0001,

        /// <summary>
        /// Select groups.
        /// </summary>
        Groups = 0x0002,

        /// <summary>
        /// Select computers.
        /// </summary>
        Computers = 0x0004,

        /// <summary>
        /// Select contacts.
        /// </summary>
        Contacts = 0x0008,

        /// <summary>
        /// Select built in groups.
        /// </summary>
        BuiltInGroups = 0x0010,

        /// <summary>
        /// Select well known groups.
        /// </summary>
        WellKnownPrincipals = 0x0020,

        /// <summary>
        /// Select all object types.
        /// </summary>
        All = 0x3F
    }
}
