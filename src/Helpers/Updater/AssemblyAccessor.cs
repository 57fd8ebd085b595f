/*
 * Loads an assembly file, or takes the running entry assembly, and reads its version and
 * descriptive attributes for update checks. The constructor throws if a named file is missing; a
 * file that is not a valid assembly is logged and, when asked, deleted, leaving no assembly
 * loaded. Every property checks for that empty state and then returns an empty string, or "0.0"
 * for the version, instead of throwing.
 */
using SetACL_Studio.Models;
using SetACL_Studio.Resources;
using System;
using System.IO;
using System.Reflection;
using MessageIds = SetACL_Studio.Resources.Constants.MessageIds;

namespace SetACL_Studio.Helpers.Updater 
{
    /// <summary>
    /// Easy accesss version infos, this is a very limited selection...
    /// </summary>
    class AssemblyAccessor
    {
        /// <summary>
        /// Null after a failed load, whether or not the corrupt file was deleted; all properties
        /// test for this first.
        /// </summary>
        private Assembly _assembly;

        /// <summary>
        /// Load an assembly for easy access.
        /// </summary>
        /// <param name="assemblyName">Filename with path; if null the entry assembly is used</param>
        /// <param name="deleteBrokenAssemblies">For automatic updates, all <see cref="BadImageFormatException"/> can safely be deleted.</param>
        /// <exception cref="System.IO.FileNotFoundException">The file is not found in the given path.</exception>
        public AssemblyAccessor(string assemblyName, bool deleteBrokenAssemblies)
        {
            if (assemblyName == null)
            {
                _assembly = Assembly.GetEntryAssembly();
                return;
            }

            // Resolved to a full path because Assembly.LoadFile requires an absolute path.
            string assemblyPath = Path.GetFullPath(assemblyName);

            if (!File.Exists(assemblyPath))
            {
                // Thrown without a message, so callers cannot tell from the exception which path
                // was missing.
                throw new FileNotFoundException();
            }

            try
            {
                _assembly = Assembly.LoadFile(assemblyPath);
            }
            catch (BadImageFormatException)
            {
                if (deleteBrokenAssemblies)
                {
                    File.Delete(assemblyPath);
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.InternalError_1var, "Deleted corrupt assembly '" + assemblyPath + "'"));
                    // Leaves the accessor usable: the properties then return their empty defaults.
                    _assembly = null;
                }
                else
                {
                    App.Messenger.NotifyColleagues(MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.InternalError_1var, "Corrupt assembly '" + assemblyPath + "'"));
                }
            }
        }

        /// <summary>
        /// Get Title assembly attribute.
        /// </summary>
        public string Title
        {
            get
            {
                if (_assembly == null)
                {
                    return "";
                }
                else
                {
                    // The attribute is read from the assembly only, not from inherited members.
                    object[] assemblyTitles = _assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                    if (assemblyTitles.Length > 0)
                    {
                        AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)assemblyTitles[0];
                        // An empty title falls back to the file name of the assembly loaded
                        // here.
                        if (titleAttribute.Title != "")
                            return titleAttribute.Title;
                    }
                    // Used when there is no title attribute or it is empty; takes the file name
                    // from the assembly's code base, so "Tool.exe" gives "Tool".
                    return Path.GetFileNameWithoutExtension(_assembly.CodeBase);
                }
            }
        }

        /// <summary>
        /// Get Version assembly attribute.
        /// </summary>
        public string Version
        {
            get
            {
                if (_assembly == null)
                {
                    // A fixed low version, so a missing or corrupt assembly compares as older than
                    // any real one.
                    return "0.0";
                }
                else
                {
                    return _assembly.GetName().Version.ToString();
                }
            }
        }

        /// <summary>
        /// Get Description assembly attribute.
        /// </summary>
        public string Description
        {
            get
            {
                if (_assembly == null)
                {
                    return "";
                }
                else
                {
                    object[] attributes = _assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                    if (attributes.Length == 0)
                    {
                        return "";
                    }
                    // Only the first attribute found is used; the other attribute properties
                    // follow the same rule.
                    return ((AssemblyDescriptionAttribute)attributes[0]).Description;
                }
            }
        }

        /// <summary>
        /// Get Product assembly attribute.
        /// </summary>
        public string Product
        {
            get
            {
                if (_assembly == null)
                {
                    return "";
                }
                else
                {
                    object[] attributes = _assembly.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                    if (attributes.Length == 0)
                    {
                        return "";
                    }
                    return ((AssemblyProductAttribute)attributes[0]).Product;
                }
            }
        }

        /// <summary>
        /// Get Copyright assembly attribute.
        /// </summary>
        public string Copyright
        {
            get
            {
                if (_assembly == null)
                {
                    return "";
                }
                else
                {
                    object[] attributes = _assembly.GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                    if (attributes.Length == 0)
                    {
                        return "";
                    }
                    return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
                }
            }
        }

        /// <summary>
        /// Get Company assembly attribute.
        /// </summary>
        public string Company
        {
            get
            {
                if (_assembly == null)
                {
                    return "";
                }
                else
                {
                    object[] attributes = _assembly.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                    if (attributes.Length == 0)
                    {
                        return "";
                    }
                    return ((AssemblyCompanyAttribute)attributes[0]).Company;

                }
            }
        }
    }
}
