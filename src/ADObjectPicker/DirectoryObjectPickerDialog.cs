/*
 * DirectoryObjectPickerDialog: the Windows directory object picker (COM class DsObjectPicker)
 * wrapped as a common dialog. The allowed object types become the scope filters, every location
 * is offered as a scope with the default locations as the starting scope, and the one object the
 * user selects comes back with the attributes named in AttributesToFetch.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// Lets the user select one user, group or other directory object.
    /// </summary>
    public class DirectoryObjectPickerDialog : CommonDialog
    {
        // COM class of the directory object picker
        private static readonly Guid _clsidDsObjectPicker = new Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7");

        // Clipboard format of the selection list in the data object the picker returns
        private const string CFSTR_DSOP_DS_SELECTION_LIST = "CFSTR_DSOP_DS_SELECTION_LIST";

        // Every location is offered; the default locations only decide where the dialog starts.
        private const Locations _offeredLocations = Locations.All;

        // Scope types (DSOP_SCOPE_INIT_INFO.flType)
        private const uint DSOP_SCOPE_TYPE_TARGET_COMPUTER = 0x00000001;
        private const uint DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN = 0x00000002;
        private const uint DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x00000004;
        private const uint DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN = 0x00000008;
        private const uint DSOP_SCOPE_TYPE_GLOBAL_CATALOG = 0x00000010;
        private const uint DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x00000020;
        private const uint DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040;
        private const uint DSOP_SCOPE_TYPE_WORKGROUP = 0x00000080;
        private const uint DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x00000100;
        private const uint DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200;

        // Scope flags (DSOP_SCOPE_INIT_INFO.flScope)
        private const uint DSOP_SCOPE_FLAG_STARTING_SCOPE = 0x00000001;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS = 0x00000040;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS = 0x00000080;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS = 0x00000100;
        private const uint DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS = 0x00000200;

        // Uplevel filters (DSOP_UPLEVEL_FILTER_FLAGS)
        private const uint DSOP_FILTER_USERS = 0x00000002;
        private const uint DSOP_FILTER_BUILTIN_GROUPS = 0x00000004;
        private const uint DSOP_FILTER_WELL_KNOWN_PRINCIPALS = 0x00000008;
        private const uint DSOP_FILTER_UNIVERSAL_GROUPS_DL = 0x00000010;
        private const uint DSOP_FILTER_UNIVERSAL_GROUPS_SE = 0x00000020;
        private const uint DSOP_FILTER_GLOBAL_GROUPS_DL = 0x00000040;
        private const uint DSOP_FILTER_GLOBAL_GROUPS_SE = 0x00000080;
        private const uint DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL = 0x00000100;
        private const uint DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE = 0x00000200;
        private const uint DSOP_FILTER_CONTACTS = 0x00000400;
        private const uint DSOP_FILTER_COMPUTERS = 0x00000800;

        // Downlevel filters (DSOP_FILTER_FLAGS.flDownlevel)
        private const uint DSOP_DOWNLEVEL_FILTER_USERS = 0x80000001;
        private const uint DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS = 0x80000002;
        private const uint DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS = 0x80000004;
        private const uint DSOP_DOWNLEVEL_FILTER_COMPUTERS = 0x80000008;
        private const uint DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = 0x80008000;
        private const uint DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS = 0x80020000;

        // Data object constants
        private const uint TYMED_HGLOBAL = 1;
        private const int S_OK = 0;
        private const int S_FALSE = 1;

        private List<string> _attributesToFetch = new List<string>();

        /// <summary>
        /// Starts with every object type allowed and no default location.
        /// </summary>
        public DirectoryObjectPickerDialog()
        {
            Reset();
        }

        /// <summary>
        /// The object types the user may select.
        /// </summary>
        public ObjectTypes AllowedObjectTypes { get; set; }

        /// <summary>
        /// The locations the dialog starts in.
        /// </summary>
        public Locations DefaultLocations { get; set; }

        /// <summary>
        /// Names of the attributes fetched for the selected object, in the order they are added;
        /// DirectoryObject.FetchedAttributes has the values in the same order.
        /// </summary>
        public List<string> AttributesToFetch
        {
            get
            {
                return _attributesToFetch;
            }
        }

        /// <summary>
        /// The object the user selected, or null if the dialog was cancelled or nothing was selected.
        /// </summary>
        public DirectoryObject SelectedObject { get; private set; }

        /// <summary>
        /// Restores the defaults.
        /// </summary>
        public override void Reset()
        {
            AllowedObjectTypes = ObjectTypes.All;
            DefaultLocations = Locations.None;
            _attributesToFetch.Clear();
            SelectedObject = null;
        }

        /// <summary>
        /// Shows the picker; true when the user selected an object, false when he cancelled.
        /// Failing picker calls throw a COMException.
        /// </summary>
        protected override bool RunDialog(IntPtr hwndOwner)
        {
            SelectedObject = null;

            IDsObjectPicker picker = (IDsObjectPicker)Activator.CreateInstance(Type.GetTypeFromCLSID(_clsidDsObjectPicker, true));
            IDataObject dataObject = null;

            // Native blocks handed to Initialize; they stay allocated until the dialog has closed.
            List<DSOP_SCOPE_INIT_INFO> scopes = GetScopes();
            int scopeSize = Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
            IntPtr scopeBlock = Marshal.AllocHGlobal(scopeSize * scopes.Count);
            IntPtr[] attributeNames = new IntPtr[_attributesToFetch.Count];
            IntPtr attributeBlock = Marshal.AllocHGlobal(IntPtr.Size * Math.Max(attributeNames.Length, 1));
            int scopesWritten = 0;

            try
            {
                for (; scopesWritten < scopes.Count; scopesWritten++)
                {
                    Marshal.StructureToPtr(scopes[scopesWritten], IntPtr.Add(scopeBlock, scopesWritten * scopeSize), false);
                }
                for (int i = 0; i < attributeNames.Length; i++)
                {
                    attributeNames[i] = Marshal.StringToHGlobalUni(_attributesToFetch[i]);
                }
                Marshal.Copy(attributeNames, 0, attributeBlock, attributeNames.Length);

                DSOP_INIT_INFO initInfo = new DSOP_INIT_INFO();
                initInfo.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_INIT_INFO));
                initInfo.pwzTargetComputer = null;      // the local computer
                initInfo.cDsScopeInfos = (uint)scopes.Count;
                initInfo.aDsScopeInfos = scopeBlock;
                initInfo.flOptions = 0;                 // single selection
                initInfo.cAttributesToFetch = (uint)attributeNames.Length;
                initInfo.apwzAttributeNames = attributeBlock;

                int hr = picker.Initialize(ref initInfo);
                if (hr != S_OK)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                hr = picker.InvokeDialog(hwndOwner, out dataObject);
                if (hr == S_FALSE || dataObject == null)
                {
                    // cancelled
                    return false;
                }
                if (hr != S_OK)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }

                SelectedObject = ReadSelection(dataObject);
                return SelectedObject != null;
            }
            finally
            {
                for (int i = 0; i < scopesWritten; i++)
                {
                    Marshal.DestroyStructure(IntPtr.Add(scopeBlock, i * scopeSize), typeof(DSOP_SCOPE_INIT_INFO));
                }
                Marshal.FreeHGlobal(scopeBlock);
                foreach (IntPtr name in attributeNames)
                {
                    if (name != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(name);
                    }
                }
                Marshal.FreeHGlobal(attributeBlock);

                if (dataObject != null)
                {
                    Marshal.ReleaseComObject(dataObject);
                }
                Marshal.ReleaseComObject(picker);
            }
        }

        /// <summary>
        /// One scope entry for the default locations, marked as the starting scope, and one for
        /// all other locations; both with the filters of the allowed object types.
        /// </summary>
        private List<DSOP_SCOPE_INIT_INFO> GetScopes()
        {
            List<DSOP_SCOPE_INIT_INFO> scopes = new List<DSOP_SCOPE_INIT_INFO>();

            uint startTypes = GetScopeTypes(DefaultLocations);
            uint otherTypes = GetScopeTypes(_offeredLocations & ~DefaultLocations);

            if (startTypes != 0)
            {
                scopes.Add(GetScope(startTypes, DSOP_SCOPE_FLAG_STARTING_SCOPE));
            }
            if (otherTypes != 0)
            {
                scopes.Add(GetScope(otherTypes, 0));
            }

            return scopes;
        }

        private DSOP_SCOPE_INIT_INFO GetScope(uint scopeTypes, uint scopeFlags)
        {
            DSOP_SCOPE_INIT_INFO scope = new DSOP_SCOPE_INIT_INFO();
            scope.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_SCOPE_INIT_INFO));
            scope.flType = scopeTypes;
            scope.flScope = scopeFlags | GetDefaultFilter(AllowedObjectTypes);
            scope.FilterFlags.Uplevel.flBothModes = GetUplevelFilter(AllowedObjectTypes);
            scope.FilterFlags.flDownlevel = GetDownlevelFilter(AllowedObjectTypes);
            scope.pwzDcName = null;
            scope.pwzADsPath = null;
            scope.hr = 0;
            return scope;
        }

        private static uint GetScopeTypes(Locations locations)
        {
            uint scopeTypes = 0;

            if ((locations & Locations.LocalComputer) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_TARGET_COMPUTER;
            }
            if ((locations & Locations.JoinedDomain) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN | DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN;
            }
            if ((locations & Locations.EnterpriseDomain) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN;
            }
            if ((locations & Locations.GlobalCatalog) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_GLOBAL_CATALOG;
            }
            if ((locations & Locations.ExternalDomain) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN | DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN;
            }
            if ((locations & Locations.Workgroup) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_WORKGROUP;
            }
            if ((locations & Locations.UserEntered) != 0)
            {
                scopeTypes |= DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE | DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE;
            }

            return scopeTypes;
        }

        /// <summary>
        /// The object types checked when the dialog opens.
        /// </summary>
        private static uint GetDefaultFilter(ObjectTypes types)
        {
            uint flags = 0;

            if ((types & ObjectTypes.Users) != 0)
            {
                flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS;
            }
            if ((types & (ObjectTypes.Groups | ObjectTypes.BuiltInGroups)) != 0)
            {
                flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS;
            }
            if ((types & ObjectTypes.Computers) != 0)
            {
                flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS;
            }
            if ((types & ObjectTypes.Contacts) != 0)
            {
                flags |= DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS;
            }

            return flags;
        }

        private static uint GetUplevelFilter(ObjectTypes types)
        {
            uint filter = 0;

            if ((types & ObjectTypes.Users) != 0)
            {
                filter |= DSOP_FILTER_USERS;
            }
            if ((types & ObjectTypes.Groups) != 0)
            {
                filter |= DSOP_FILTER_UNIVERSAL_GROUPS_DL | DSOP_FILTER_UNIVERSAL_GROUPS_SE |
                          DSOP_FILTER_GLOBAL_GROUPS_DL | DSOP_FILTER_GLOBAL_GROUPS_SE |
                          DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL | DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE;
            }
            if ((types & ObjectTypes.Computers) != 0)
            {
                filter |= DSOP_FILTER_COMPUTERS;
            }
            if ((types & ObjectTypes.Contacts) != 0)
            {
                filter |= DSOP_FILTER_CONTACTS;
            }
            if ((types & ObjectTypes.BuiltInGroups) != 0)
            {
                filter |= DSOP_FILTER_BUILTIN_GROUPS;
            }
            if ((types & ObjectTypes.WellKnownPrincipals) != 0)
            {
                filter |= DSOP_FILTER_WELL_KNOWN_PRINCIPALS;
            }

            return filter;
        }

        /// <summary>
        /// Downlevel scopes know no contacts; built-in groups are among the local groups there.
        /// </summary>
        private static uint GetDownlevelFilter(ObjectTypes types)
        {
            uint filter = 0;

            if ((types & ObjectTypes.Users) != 0)
            {
                filter |= DSOP_DOWNLEVEL_FILTER_USERS;
            }
            if ((types & ObjectTypes.Groups) != 0)
            {
                filter |= DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS | DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS;
                if ((types & ObjectTypes.BuiltInGroups) == 0)
                {
                    filter |= DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS;
                }
            }
            else if ((types & ObjectTypes.BuiltInGroups) != 0)
            {
                filter |= DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS;
            }
            if ((types & ObjectTypes.Computers) != 0)
            {
                filter |= DSOP_DOWNLEVEL_FILTER_COMPUTERS;
            }
            if ((types & ObjectTypes.WellKnownPrincipals) != 0)
            {
                filter |= DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS;
            }

            return filter;
        }

        /// <summary>
        /// Reads the first entry of the DS_SELECTION_LIST in the data object, or null if it holds
        /// none. The list is a native block: two ULONGs (cItems, cFetchedAttributes) followed by
        /// cItems DS_SELECTION entries, each pointing to cFetchedAttributes VARIANTs.
        /// </summary>
        private static DirectoryObject ReadSelection(IDataObject dataObject)
        {
            FORMATETC format = new FORMATETC();
            format.cfFormat = DataFormats.GetFormat(CFSTR_DSOP_DS_SELECTION_LIST).Id;
            format.ptd = IntPtr.Zero;
            format.dwAspect = (uint)DVASPECT.DVASPECT_CONTENT;
            format.lindex = -1;
            format.tymed = TYMED_HGLOBAL;

            STGMEDIUM medium = new STGMEDIUM();
            medium.tymed = TYMED_HGLOBAL;

            int hr = dataObject.GetData(ref format, ref medium);
            if (hr != S_OK)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            try
            {
                IntPtr list = PInvoke.GlobalLock(medium.hGlobal);
                try
                {
                    int count = Marshal.ReadInt32(list, 0);
                    int fetchedCount = Marshal.ReadInt32(list, 4);
                    if (count < 1)
                    {
                        return null;
                    }

                    // The entries start after the two ULONGs; 8 bytes is aligned for pointers on
                    // 32 and 64 bit alike.
                    DS_SELECTION selection = (DS_SELECTION)Marshal.PtrToStructure(IntPtr.Add(list, 8), typeof(DS_SELECTION));

                    object[] fetchedAttributes;
                    if (selection.pvarFetchedAttributes != IntPtr.Zero && fetchedCount > 0)
                    {
                        fetchedAttributes = Marshal.GetObjectsForNativeVariants(selection.pvarFetchedAttributes, fetchedCount);
                    }
                    else
                    {
                        fetchedAttributes = new object[fetchedCount];
                    }

                    return new DirectoryObject(selection.pwzName, fetchedAttributes);
                }
                finally
                {
                    PInvoke.GlobalUnlock(medium.hGlobal);
                }
            }
            finally
            {
                PInvoke.ReleaseStgMedium(ref medium);
            }
        }
    }
}
