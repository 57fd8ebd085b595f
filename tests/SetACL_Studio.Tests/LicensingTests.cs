/*
 * Tests of the licensing rules: the trial counted from the first start, and that no stored key
 * licenses the program (the licensing library stand-in refuses every key).
 */
using System;
using Microsoft.Win32;
using SetACL_Studio.Helpers;
using SetACL_Studio.Resources;
using Xunit;

namespace SetACL_Studio.Tests
{
    /// <summary>
    /// Each test runs on its own registry key, deleted before and after.
    /// </summary>
    public class LicensingTests : IDisposable
    {
        private const string TestKey = @"Software\SetACL_Studio.Tests\Licensing";

        public LicensingTests()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
            Licensing.BaseKey = TestKey;
            Licensing.ResetLicenseState();
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(TestKey, false);
            Licensing.BaseKey = Constants.ProductBaseKey;
            Licensing.ResetLicenseState();
        }

        [Fact]
        public void FirstStart_GivesFullTrialAndUnrestrictedMode()
        {
            Assert.False(Licensing.IsLicensed);
            Assert.True(Licensing.InTrialPeriod);
            Assert.Equal(Constants.TrialDays, Licensing.TrialDaysLeft);
            Assert.True(Licensing.UnrestrictedMode);
        }

        [Fact]
        public void PastTrialDays_NeitherLicensedNorUnrestricted()
        {
            Licensing.FirstStart = DateTime.UtcNow.AddDays(-Constants.TrialDays).AddMinutes(-1);

            Assert.False(Licensing.InTrialPeriod);
            Assert.Equal(0, Licensing.TrialDaysLeft);
            Assert.False(Licensing.IsLicensed);
            Assert.False(Licensing.UnrestrictedMode);
        }

        [Fact]
        public void StoredKey_DoesNotLicense()
        {
            Licensing.FirstStart = DateTime.UtcNow.AddDays(-Constants.TrialDays - 1);

            Licensing.StoreSerial("ABCDE-12345-FGHIJ-67890");
            Licensing.ResetLicenseState();

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TestKey))
            {
                Assert.Equal("ABCDE-12345-FGHIJ-67890", key.GetValue(Constants.LicenseValueName));
            }
            Assert.False(Licensing.IsLicensed);
            Assert.False(Licensing.UnrestrictedMode);
        }
    }
}
