/*
 * Registers the program with Windows Error Reporting and the restart manager, so that Windows
 * starts it again after a crash, a hang or an update restart.
 */
using System;
using System.Runtime.InteropServices;

namespace SetACL_Studio.WinAPI
{
    public class ApplicationRestart
    {
        public static readonly ApplicationRestart Instance = new ApplicationRestart();

        /// <summary>
        /// When Windows must not restart the program (dwFlags of RegisterApplicationRestart).
        /// </summary>
        [Flags]
        public enum RestartRestrictions
        {
            None = 0,
            NotOnCrash = 1,
            NotOnHang = 2,
            NotOnPatch = 4,
            NotOnReboot = 8
        }

        [DllImport("kernel32.dll", EntryPoint = "RegisterApplicationRestart", CharSet = CharSet.Unicode)]
        private static extern int NativeRegisterApplicationRestart(string pwzCommandline, RestartRestrictions dwFlags);

        private ApplicationRestart()
        {
        }

        /// <summary>
        /// Returns true if Windows accepted the registration.
        /// </summary>
        /// <param name="commandLine">The arguments the restarted program gets.</param>
        public bool RegisterApplicationRestart(string commandLine, RestartRestrictions restrictions)
        {
            return NativeRegisterApplicationRestart(commandLine, restrictions) == 0;
        }
    }
}
