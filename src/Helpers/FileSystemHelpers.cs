using SetACL_Studio.Resources;

namespace SetACL_Studio.Helpers
{
    class FileSystemHelpers
    {
        /// <summary>
        /// From a path return the last element.
        /// </summary>
        /// <param name="path">
        /// File folder path in the format: "drive:\[folder\ ...]file.{ext}"
        /// Element can be a folder or file.
        /// </param>
        /// <returns>The last element like "file.ext"</returns>
        public static string GetLastPathElement(string path)
        {
            // Null input gives an empty string rather than an exception.
            if (path == null)
            {
                return "";
            }

            // Only backslashes count as separators; forward slashes are kept as part of the name.
            int lastElementStartPos = path.LastIndexOf('\\');

            if (lastElementStartPos == -1)
            {
                // input path doesn't contain any backslashes
                return path;
            }

            // doesn't end with backslash, e.g. "C:\Programme"
            if (lastElementStartPos < path.Length - 1)
            {
                // return last path element
                return path.Substring(lastElementStartPos + 1);
            }

            // path can't be reduced any further
            return path;
        }

        /// <summary>
        /// Strip last element of a given file-system path.
        /// </summary>
        /// <param name="path">
        /// File folder path in the format: "x:\[folder\ ...]file.{ext}"
        /// Element can be a folder or file.
        /// </param>
        /// <returns>
        /// Path with last element removed in the format "x:\[folder\ ...]"
        /// or empty string if reduction was not successful.
        /// </returns>
        public static string StripLastPathElement(string path)
        {
            if (path == null)
            {
                return "";
            }

            int lastElementStartPos = path.LastIndexOf('\\');

            // "C:\Programme\Tools" gives "C:\Programme"; input with no backslash or ending in one
            // gives an empty string.
            if( lastElementStartPos != -1)
            {
                // doesn't end with backslash, e.g. "C:\Programme"
                if( lastElementStartPos < path.Length -1)
                {
                    // strip last path element
                    path = path.Substring(0, lastElementStartPos +1);
                }
                else
                {
                    // path can't be reduced any further
                    return "";
                }
            }
            else
            {
                // cannot contain last path element anymore
                return "";
            }

            // ends with backslash: "C:\Programme\"...strip this off
            return path.TrimEnd('\\');
        }

        /// <summary>
        /// Return roaming storage folder for Studio
        /// </summary>
        /// <returns>Path like "...\AppData\Roaming\{vendor name}\{product name}"</returns>
        public static string GetRoamingStorageFolder()
        {
            // The folder path is only built here; nothing checks that it exists or creates it.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData)
                + "\\" + Constants.VendorName + "\\" + Constants.ProductName;
        }

        /// <summary>
        /// Return local storage folder for Studio
        /// </summary>
        /// <returns>Path like "...\AppData\Local\{vendor name}\{product name}"</returns>
        public static string GetLocalStorageFolder()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData)
                + "\\" + Constants.VendorName + "\\" + Constants.ProductName;
        }
    }
}
