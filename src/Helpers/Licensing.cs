/*
 * Licensing state of the program: the trial period counted from the first start, the license key
 * stored in the registry, and its check through the licensing library.
 */
using System;
using System.Globalization;
using Microsoft.Win32;
using LicensingLibrary;
using SetACL_Studio.Resources;

namespace SetACL_Studio.Helpers
{
    /// <summary>
    /// Answers whether this copy is licensed or in its trial period. The first start and the
    /// license key are kept under HKCU <see cref="Constants.ProductBaseKey"/>, so they survive
    /// restarts. The key's check result is cached for <see cref="Constants.LicCheckInterval_Minutes"/>.
    /// </summary>
    public static class Licensing
    {
        private const string FirstStartValueName = "FirstStart";

        private static readonly object _lock = new object();
        private static LicenseState _licenseState = LicenseState.unknown;
        private static DateTime _lastCheck = DateTime.MinValue;

        /// <summary>
        /// True if a stored license key was accepted by the licensing library. The key is checked
        /// again when the state was reset or the last check is older than the check interval.
        /// </summary>
        public static bool IsLicensed
        {
            get
            {
                lock (_lock)
                {
                    if ((_licenseState == LicenseState.unknown) || (DateTime.UtcNow - _lastCheck > TimeSpan.FromMinutes(Constants.LicCheckInterval_Minutes)))
                    {
                        CheckLicense();
                    }

                    return _licenseState == LicenseState.licensed;
                }
            }
        }

        /// <summary>
        /// True while fewer than <see cref="Constants.TrialDays"/> days have passed since the first start.
        /// </summary>
        public static bool InTrialPeriod
        {
            get
            {
                return TrialDaysLeft > 0;
            }
        }

        /// <summary>
        /// Whole days left of the trial; the full trial on the first start, 0 once it is over.
        /// </summary>
        public static int TrialDaysLeft
        {
            get
            {
                int daysUsed = (int)(DateTime.UtcNow - FirstStart).TotalDays;
                int daysLeft = Constants.TrialDays - daysUsed;

                if (daysLeft < 0)
                {
                    return 0;
                }
                if (daysLeft > Constants.TrialDays)
                {
                    // The clock was set back before the first start
                    return Constants.TrialDays;
                }
                return daysLeft;
            }
        }

        /// <summary>
        /// Licensed or in the trial: only then may security descriptors be saved or reset.
        /// </summary>
        public static bool UnrestrictedMode
        {
            get
            {
                return IsLicensed || InTrialPeriod;
            }
        }

        /// <summary>
        /// Stores the license key in the registry; it is checked on the next query after
        /// <see cref="ResetLicenseState"/> or the check interval.
        /// </summary>
        public static void StoreSerial(string licenseKey)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.ProductBaseKey))
            {
                key.SetValue(Constants.LicenseValueName, licenseKey ?? "", RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Forgets the cached check result, so the next query checks the stored key again.
        /// </summary>
        public static void ResetLicenseState()
        {
            lock (_lock)
            {
                _licenseState = LicenseState.unknown;
            }
        }

        /// <summary>
        /// The time of the first start (UTC). Recorded the first time it is asked for; a stored
        /// value that cannot be read counts as a trial long over.
        /// </summary>
        private static DateTime FirstStart
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.ProductBaseKey))
                {
                    object stored = key.GetValue(FirstStartValueName);
                    if (stored == null)
                    {
                        DateTime now = DateTime.UtcNow;
                        key.SetValue(FirstStartValueName, now.ToString("o", CultureInfo.InvariantCulture), RegistryValueKind.String);
                        return now;
                    }

                    DateTime firstStart;
                    if (!DateTime.TryParse(stored.ToString(), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out firstStart))
                    {
                        return DateTime.MinValue;
                    }
                    return firstStart.ToUniversalTime();
                }
            }
        }

        /// <summary>
        /// Reads the stored key and lets the licensing library check it for this version or for
        /// all versions. Call with _lock held.
        /// </summary>
        private static void CheckLicense()
        {
            string licenseKey;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Constants.ProductBaseKey))
            {
                licenseKey = key.GetValue(Constants.LicenseValueName) as string;
            }

            bool valid = false;
            if (!string.IsNullOrEmpty(licenseKey))
            {
                valid = LicenseKeyChecker.IsValid(licenseKey, Constants.LicVendorName, Constants.LicDeveloperKey, Constants.LicPublicKey, Constants.LicProductInfoThisVersion)
                    || LicenseKeyChecker.IsValid(licenseKey, Constants.LicVendorName, Constants.LicDeveloperKey, Constants.LicPublicKey, Constants.LicProductInfoAllVersions);
            }

            _licenseState = valid ? LicenseState.licensed : LicenseState.unlicensed;
            _lastCheck = DateTime.UtcNow;
        }
    }
}
