/*
 * Facts about the account the program runs under.
 */
using System.Security.Principal;

namespace SetACL_Studio.Helpers
{
    public static class UserAccounts
    {
        /// <summary>
        /// True if the process runs with the rights of the Administrators group (elevated).
        /// </summary>
        public static bool IsCurrentUserAdmin()
        {
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }
    }
}
