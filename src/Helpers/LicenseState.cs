/*
 * Three license states: not yet known, licensed and unlicensed.
 */
namespace SetACL_Studio.Helpers
{
    internal enum LicenseState
    {
        unknown,
        licensed,
        unlicensed
    }
}
