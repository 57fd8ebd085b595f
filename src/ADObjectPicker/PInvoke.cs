/*
 * Declares native entry points for locking and unlocking global memory handles and releasing COM
 * storage mediums.
 */
using System;
using System.Runtime.InteropServices;

namespace SetACL_Studio.ADObjectPicker
{
  /// <summary>
  /// also see http://pinvoke.net
  /// </summary>
  internal class PInvoke
  {
    [DllImport("Kernel32.dll", SetLastError = true)]
    public static extern IntPtr GlobalLock(IntPtr hMem);

    [DllImport("Kernel32.dll", SetLastError = true)]
    public static extern bool GlobalUnlock(IntPtr hMem);
    
    /// <summary>
    /// Takes the medium by reference so ole32 frees it in place.
    /// </summary>
    [DllImport("ole32.dll")]
    internal static extern void ReleaseStgMedium([In] ref STGMEDIUM pmedium);
  }
}
