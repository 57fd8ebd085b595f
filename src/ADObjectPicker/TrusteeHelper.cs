/*
 * TrusteeHelper: conversions of trustee identities, used where the directory object picker hands
 * back a SID in its binary form.
 */
using System.Security.Principal;

namespace SetACL_Studio.Helpers
{
    /// <summary>
    /// Conversions of trustee identities.
    /// </summary>
    public class TrusteeHelper
    {
        /// <summary>
        /// Returns the string form (S-1-5-32-544) of a SID given in its binary form.
        /// </summary>
        public static string SIDtoString(byte[] sid)
        {
            return new SecurityIdentifier(sid, 0).ToString();
        }
    }
}
