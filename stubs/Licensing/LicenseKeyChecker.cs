/*
 * Stand-in for the licensing library (the vendor's key verification library, which cannot be had):
 * it refuses every key, so no copy is ever licensed through it.
 */
namespace LicensingLibrary
{
    /// <summary>
    /// Checks a license key against the vendor's public key and a product info string.
    /// </summary>
    public static class LicenseKeyChecker
    {
        /// <summary>
        /// Returns true if the key was issued by the vendor for the given product. This stand-in
        /// cannot verify any key and therefore refuses every key.
        /// </summary>
        public static bool IsValid(string licenseKey, string vendorName, string developerKey, string publicKey, string productInfo)
        {
            return false;
        }
    }
}
