/*
 * Win32 constants the program compares results with.
 */
namespace SetACL_Studio.WinAPI
{
    public static class NativeConstants
    {
        public enum Win32ErrorCodes
        {
            ERROR_SUCCESS = 0,
            ERROR_FILE_NOT_FOUND = 2,
            ERROR_ACCESS_DENIED = 5,
            ERROR_ALREADY_EXISTS = 183
        }
    }
}
