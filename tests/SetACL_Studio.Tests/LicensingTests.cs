/*
 * Tests of the licensing rules: the trial counted from the first start, and that no stored key
 * licenses the program (the licensing library stand-in refuses every key). The tests set the
 * first start by writing it where the program keeps it, and put back what was there.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using SetACL_Studio.Helpers;
using SetACL_Studio.Resources;
using Xunit;

namespace SetACL_Studio.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and disposes it afterwards, so the constructor and
    /// Dispose wrap every test: they save and clear the first-start and license values, then put
    /// them back.
    /// </summary>
    public class LicensingTests : IDisposable
    {
        private const string FirstStartValueName = "FirstStart";
        /// <summary>
        /// These hold the registry values as they were before the test, or null if the value did
        /// not exist.
        /// </summary>
        private readonly object _firstStart;
        private readonly object _licenseKey;

        public LicensingTests()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.ProductBaseKey))
            {
                _firstStart = key.GetValue(FirstStartValueName);
                _licenseKey = key.GetValue(Constants.LicenseValueName);
                // Passing false to DeleteValue means a value that is already missing raises no
                // error.
                key.DeleteValue(FirstStartValueName, false);
                key.DeleteValue(Constants.LicenseValueName, false);
            }
            // Licensing keeps its state across reads, so it is reset here to make the next read
            // see the cleared registry.
            Licensing.ResetLicenseState();
        }

        public void Dispose()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.ProductBaseKey))
            {
                Restore(key, FirstStartValueName, _firstStart);
                Restore(key, Constants.LicenseValueName, _licenseKey);
            }
            Licensing.ResetLicenseState();
        }

        private static void Restore(RegistryKey key, string name, object value)
        {
            // A null here means the value was absent before the test, so it is deleted rather than
            // written as an empty value.
            if (value == null)
                key.DeleteValue(name, false);
            else
                key.SetValue(name, value);
        }

        private static void SetFirstStart(DateTime firstStart)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.ProductBaseKey))
            {
                // The round-trip "o" format in the invariant culture keeps the full date, time and
                // kind, whatever the machine's culture.
                key.SetValue(FirstStartValueName, firstStart.ToString("o", CultureInfo.InvariantCulture));
            }
        }

        [Fact]
        public void FirstStart_GivesFullTrialAndUnrestrictedMode()
        {
            // The constructor removed the first-start value, so this run counts as the first start
            // and the whole trial length remains.
            Assert.False(Licensing.IsLicensed);
            Assert.True(Licensing.InTrialPeriod);
            Assert.Equal(Constants.TrialDays, Licensing.TrialDaysLeft);
            Assert.True(Licensing.UnrestrictedMode);
        }

        [Fact]
        public void PastTrialDays_NeitherLicensedNorUnrestricted()
        {
            // Moving the start back TrialDays days plus one minute places it just past the end, so
            // zero days remain rather than a partial day.
            SetFirstStart(DateTime.UtcNow.AddDays(-Constants.TrialDays).AddMinutes(-1));

            Assert.False(Licensing.InTrialPeriod);
            Assert.Equal(0, Licensing.TrialDaysLeft);
            Assert.False(Licensing.IsLicensed);
            Assert.False(Licensing.UnrestrictedMode);
        }

        [Fact]
        public void StoredKey_DoesNotLicense()
        {
            SetFirstStart(DateTime.UtcNow.AddDays(-Constants.TrialDays - 1));

            // The key is stored and the state is reset before reading, so IsLicensed has to
            // evaluate the stored key instead of a cached answer.
            Licensing.StoreSerial("ABCDE-12345-FGHIJ-67890");
            Licensing.ResetLicenseState();

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.ProductBaseKey))
            {
                // The key is written to the registry exactly as given, yet it still licenses
                // nothing.
                Assert.Equal("ABCDE-12345-FGHIJ-67890", key.GetValue(Constants.LicenseValueName));
            }
            Assert.False(Licensing.IsLicensed);
            Assert.False(Licensing.UnrestrictedMode);
        }
    }
}
