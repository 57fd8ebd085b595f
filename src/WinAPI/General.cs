using System;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

//These are the native Win32 declarations
//Marked as internal so that we must always roll our own, managed version
namespace SetACL_Studio.WinAPI
{
    /// <summary>
    /// Native declarations; the error mode values are combinable flags.
    /// </summary>
    internal class General
    {
        [Flags]
        public enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }
    
        [DllImport("kernel32.dll")]
        internal static extern ErrorModes SetErrorMode(ErrorModes uMode);
    
        /// <summary>
        /// Unicode charset matches the wide-character entry point; returns IntPtr.Zero on failure
        /// with the error in Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("kernel32", SetLastError = true, CharSet=CharSet.Unicode)]
        public static extern IntPtr LoadLibrary(string libraryName);
    }
}
