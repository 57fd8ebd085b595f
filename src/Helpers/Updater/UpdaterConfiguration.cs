/*
 * What the updater knows of an installed program: its version, read from the program's assembly.
 */
namespace SetACL_Studio.Helpers.Updater
{
    class UpdaterConfiguration
    {
        readonly AssemblyAccessor _assemblyAccessor;

        /// <param name="assemblyPath">The program's assembly; null for the running program.</param>
        public UpdaterConfiguration(string assemblyPath)
        {
            _assemblyAccessor = new AssemblyAccessor(assemblyPath, false);
        }

        /// <summary>
        /// The version as "Major.Minor.Build.Revision".
        /// </summary>
        public string InstalledVersion
        {
            get { return _assemblyAccessor.Version; }
        }
    }
}
