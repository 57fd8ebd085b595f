/*
 * Holds application-wide read-only values: product and licensing names, trial length, registry
 * location, web addresses, and the identifiers used for messages sent through the application
 * messenger. Static readonly fields are initialized in the order they are written. Fields built
 * from other fields must therefore come after them.
 */
using System;

namespace SetACL_Studio.Resources
{
    public class Constants
    {
        // Declare strings before integers to allow their use in in-place initialization of the integers

        /// <summary>
        /// Product data
        /// </summary>
        public static readonly string VendorName = "Sample Vendor";
        public static readonly string ProductName = "SetACL Studio";

        /// <summary>
        /// Licensing
        /// </summary>
        public static readonly string LicVendorName = "Sample Vendor";
        public static readonly string LicDeveloperKey = "<DEVELOPER_KEY>";
        public static readonly string LicPublicKey = "<PUBLIC_KEY>";
        public static readonly string LicProductInfoThisVersion = "SAS1";
        public static readonly string LicProductInfoAllVersions = "SASAll";
        public static readonly int    TrialDays = 30;
        /// <summary>
        /// A double, so the check interval may be a fraction of a minute.
        /// </summary>
        public static readonly double LicCheckInterval_Minutes = 5;

        /// <summary>
        /// Other constants
        /// </summary>
        public static readonly bool IsBeta = false;
        public static readonly string SerializationSubfolder = "PersistentState";
        /// <summary>
        /// A registry path with no hive; the code that uses it must choose one.
        /// </summary>
        public static readonly string ProductBaseKey = @"Software\Sample Vendor\SetACL Studio";
        public static readonly string LicenseValueName = "LicenseKey";

        public static readonly string WebsiteURL = "http://vendor.example/setacl-studio";
        /// <summary>
        /// Built by concatenation when the type initializes. Moving WebsiteURL below these lines
        /// would let them read it while it is still null, giving "/help" instead of the full
        /// address.
        /// </summary>
        public static readonly string HelpLinkBaseURL = WebsiteURL + "/help";
        public static readonly string HelpLinkEventBaseURL = HelpLinkBaseURL + @"/event-log/id";
        public static readonly string SupportEMailAddress = "support@vendor.example";
        public static readonly string SupportEMailSubject = "Application Error Report";
        public static readonly string ShopURL = WebsiteURL + @"/buy";
        public static readonly string AppcastURL = "http://vendor.example/downloads/SetACL-Studio/versioninfo.xml";
        public static readonly string ForumURL = "http://vendor.example/forum";

        public static readonly string IconsURL = "http://icons.example";

        // A random GUID that remains constant during product lifetime and is not shared with other products
        public static readonly Guid ProductGuid = new Guid("7791A9A0-F6D7-4F2A-900E-B89D08DBC21F");

        /// <summary>
        /// Passed as the first argument to App.Messenger.NotifyColleagues, as ServiceObject does
        /// with LogMessage. The values are numbered from 0 in declaration order, so inserting a
        /// member renumbers every member after it.
        /// </summary>
        public enum MessageIds : int
        {
            SystemExplorer_SelectedItemChanged,
            BringSelectedViewModelItemIntoView,
            LogMessage,
            ACLEditor_SDChanged,
            ACLEditor_PropagationChanged,
            DoUndo_SD,
            DoUndo_Rename,
            DoUndo_CreateSubcontainer,
            SetErrorDisplayVisibility,
            LevelOfDetail_ChangedInUI,
            HideInherited_ChangedInUI
        }
    }
}
