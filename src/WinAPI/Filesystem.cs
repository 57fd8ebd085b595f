/*
 * File system operations of the explorer tree through kernel32: rename (move), create a directory
 * and delete a file or a directory tree. Each returns its result (success for a rename, else the
 * Win32 error) so the caller can show an error, and logs a failed rename or delete with the path
 * and the system's error text.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using SetACL_Studio.Models;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;

namespace SetACL_Studio.WinAPI
{
    /// <summary>
    /// Rename and create for files and directories, local paths ("C:\dir") or UNC paths
    /// ("\\PC\C$\dir").
    /// </summary>
    internal static class Filesystem
    {
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFile(string lpExistingFileName, string lpNewFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateDirectory(string lpPathName, IntPtr lpSecurityAttributes);

        /// <summary>
        /// Renames (moves) the file or directory from to the path to. Returns false on failure,
        /// which is logged.
        /// </summary>
        public static bool MoveFileWrapper(string from, string to)
        {
            if (MoveFile(from, to))
            {
                return true;
            }

            int error = Marshal.GetLastWin32Error();
            App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.RenameFailed_2var, new string[] { from, new Win32Exception(error).Message }));
            return false;
        }

        /// <summary>
        /// Creates the directory path. Returns 0 or the Win32 error; 183 (ERROR_ALREADY_EXISTS)
        /// when something of that name is there already. The caller logs errors and records
        /// the undo item itself, so noUndo changes nothing here.
        /// </summary>
        public static int CreateDirectoryWrapper(string path, bool noUndo)
        {
            if (CreateDirectory(path, IntPtr.Zero))
            {
                return 0;
            }
            return Marshal.GetLastWin32Error();
        }
    }

    /// <summary>
    /// Deletes files and directory trees. Reached through Instance.
    /// </summary>
    internal class HKBase
    {
        private static readonly HKBase _instance = new HKBase();

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool DeleteFile(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool RemoveDirectory(string lpPathName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint GetFileAttributes(string lpFileName);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool SetFileAttributes(string lpFileName, uint dwFileAttributes);

        private const uint INVALID_FILE_ATTRIBUTES = 0xFFFFFFFF;
        private const uint FILE_ATTRIBUTE_READONLY = 0x1;
        private const uint FILE_ATTRIBUTE_REPARSE_POINT = 0x400;

        private HKBase()
        {
        }

        public static HKBase Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Deletes the directory path. With all flags false it goes with everything in it:
        /// read-only entries included, a failure logged. A directory that is a link (junction or
        /// symbolic link) is removed as a link; what it points to is never touched.
        /// Returns 0 or the Win32 error of the first entry that could not be deleted.
        /// </summary>
        /// <param name="path">The directory</param>
        /// <param name="onlyIfEmpty">Remove the directory only if it is empty, without touching its content</param>
        /// <param name="contentOnly">Delete the content but keep the directory itself</param>
        /// <param name="keepReadOnly">Fail on read-only entries instead of clearing the attribute</param>
        /// <param name="noLog">Do not log a failure</param>
        public int DeleteDirectoryWrapper(string path, bool onlyIfEmpty, bool contentOnly, bool keepReadOnly, bool noLog)
        {
            int result = 0;
            uint attributes = GetFileAttributes(path);
            if (attributes == INVALID_FILE_ATTRIBUTES)
            {
                result = Marshal.GetLastWin32Error();
            }
            else if (!onlyIfEmpty && ((attributes & FILE_ATTRIBUTE_REPARSE_POINT) == 0))
            {
                result = DeleteContent(path, keepReadOnly);
            }

            if (result == 0 && !contentOnly)
            {
                result = RemoveEntry(path, true, keepReadOnly);
            }

            if (result != 0 && !noLog)
            {
                App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.DeleteFailed_2var, new string[] { path, new Win32Exception(result).Message }));
            }
            return result;
        }

        /// <summary>
        /// Deletes the file path. With all flags false a read-only file goes too, a missing file
        /// is an error and a failure is logged. Returns 0 or the Win32 error.
        /// </summary>
        /// <param name="path">The file</param>
        /// <param name="keepReadOnly">Fail on a read-only file instead of clearing the attribute</param>
        /// <param name="missingIsSuccess">Return 0 when the file does not exist</param>
        /// <param name="noLog">Do not log a failure</param>
        public int DeleteFileWrapper(string path, bool keepReadOnly, bool missingIsSuccess, bool noLog)
        {
            int result = RemoveEntry(path, false, keepReadOnly);

            if (missingIsSuccess && (result == (int)NativeConstants.Win32ErrorCodes.ERROR_FILE_NOT_FOUND))
            {
                result = 0;
            }

            if (result != 0 && !noLog)
            {
                App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.DeleteFailed_2var, new string[] { path, new Win32Exception(result).Message }));
            }
            return result;
        }

        /// <summary>
        /// Deletes everything below directory: subdirectories depth first (links only as links),
        /// then files. Stops at the first error and returns it.
        /// </summary>
        private static int DeleteContent(string directory, bool keepReadOnly)
        {
            try
            {
                foreach (DirectoryInfo subDirectory in new DirectoryInfo(directory + "\\").EnumerateDirectories())
                {
                    string subPath = directory + "\\" + subDirectory.Name;
                    int result = 0;
                    if ((subDirectory.Attributes & FileAttributes.ReparsePoint) == 0)
                    {
                        result = DeleteContent(subPath, keepReadOnly);
                    }
                    if (result == 0)
                    {
                        result = RemoveEntry(subPath, true, keepReadOnly);
                    }
                    if (result != 0)
                    {
                        return result;
                    }
                }

                foreach (FileInfo file in new DirectoryInfo(directory + "\\").EnumerateFiles())
                {
                    int result = RemoveEntry(directory + "\\" + file.Name, false, keepReadOnly);
                    if (result != 0)
                    {
                        return result;
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
                return (int)NativeConstants.Win32ErrorCodes.ERROR_ACCESS_DENIED;
            }
            catch (IOException ex)
            {
                // The low word of the HRESULT of an IOException is the Win32 error.
                return ex.HResult & 0xFFFF;
            }
            return 0;
        }

        /// <summary>
        /// Removes one directory (must be empty, or a link) or one file, clearing its read-only
        /// attribute first unless keepReadOnly. Returns 0 or the Win32 error.
        /// </summary>
        private static int RemoveEntry(string path, bool isDirectory, bool keepReadOnly)
        {
            if (!keepReadOnly)
            {
                uint attributes = GetFileAttributes(path);
                if ((attributes != INVALID_FILE_ATTRIBUTES) && ((attributes & FILE_ATTRIBUTE_READONLY) != 0))
                {
                    SetFileAttributes(path, attributes & ~FILE_ATTRIBUTE_READONLY);
                }
            }

            bool done = isDirectory ? RemoveDirectory(path) : DeleteFile(path);
            return done ? 0 : Marshal.GetLastWin32Error();
        }
    }
}
