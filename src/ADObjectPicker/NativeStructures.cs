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
