/*
 * Tests of the directory object picker's parts that run without Windows: the conversion of the
 * binary SID the picker fetches into the string form a Trustee carries.
 */
using SetACL_Studio.Helpers;
using Xunit;

namespace SetACL_Studio.Tests
{
    public class PickerTests
    {
        /// <summary>
        /// BUILTIN\Administrators: revision 1, two sub-authorities, authority 5 (big-endian),
        /// sub-authorities 32 and 544 (little-endian).
        /// </summary>
        [Fact]
        public void SIDtoString_WellKnownSidBytes_GivesStringForm()
        {
            byte[] sid = { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 0x20, 0x02, 0, 0 };

            Assert.Equal("S-1-5-32-544", TrusteeHelper.SIDtoString(sid));
        }
    }
}
