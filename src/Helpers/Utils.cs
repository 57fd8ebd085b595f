/*
 * Small helpers used across the program.
 */
using System;

namespace SetACL_Studio.Helpers
{
    public static class Utils
    {
        /// <summary>
        /// True if all bits of flag are set in value.
        /// </summary>
        public static bool Has<T>(this T value, T flag) where T : struct, Enum
        {
            long flagBits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & flagBits) == flagBits;
        }
    }
}
