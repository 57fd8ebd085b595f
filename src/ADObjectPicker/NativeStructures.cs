using System;
using System.Runtime.InteropServices;

namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// Field order and sizes follow the native scope init structure; cbSize must hold its
    /// marshalled size or Initialize rejects it.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct DSOP_SCOPE_INIT_INFO
    {
        public uint cbSize;
        public uint flType;
        public uint flScope;
        public DSOP_FILTER_FLAGS FilterFlags;
        /// <summary>
        /// Strings are marshalled as wide pointers, since the native fields are Unicode.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzDcName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzADsPath;
        public uint hr;
    }

    /// <summary>
    /// Filters for uplevel (Active Directory) scopes; a flag in flBothModes applies whether the
    /// domain runs in mixed or native mode.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DSOP_UPLEVEL_FILTER_FLAGS
    {
        public uint flBothModes;
        public uint flMixedModeOnly;
        public uint flNativeModeOnly;
    }

    /// <summary>
    /// Filters of one scope: the uplevel part for Active Directory scopes, the downlevel part for
    /// the computer, workgroup and NT4 domain scopes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct DSOP_FILTER_FLAGS
    {
        public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
        public uint flDownlevel;
    }

    /// <summary>
    /// Passed to IDsObjectPicker.Initialize; the scope array and the attribute name array are
    /// native blocks the caller allocates and frees. A null target computer means the local one.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct DSOP_INIT_INFO
    {
        public uint cbSize;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzTargetComputer;
        public uint cDsScopeInfos;
        public IntPtr aDsScopeInfos;
        public uint flOptions;
        public uint cAttributesToFetch;
        public IntPtr apwzAttributeNames;
    }

    /// <summary>
    /// Read from the picker result buffer; layout must match the native selection entry exactly or
    /// later entries are read at wrong offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    internal struct DS_SELECTION
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzName;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzADsPath;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzClass;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string pwzUPN;
        public IntPtr pvarFetchedAttributes;
        public uint flScopeType;
    }

    /// <summary>
    /// Values are bit flags per the COM standard, so they double each step.
    /// </summary>
    internal enum DVASPECT
    {
        DVASPECT_CONTENT = 1,
        DVASPECT_THUMBNAIL = 2,
        DVASPECT_ICON = 4,
        DVASPECT_DOCPRINT = 8
    }

    internal struct FORMATETC
    {
        public int cfFormat;
        public IntPtr ptd;
        public uint dwAspect;
        public int lindex;
        public uint tymed;
    }

    internal struct STGMEDIUM
    {
        public uint tymed;
        public IntPtr hGlobal;
        public IntPtr pUnkForRelease;
    }
}
