/*
 * Keeps small values across restarts: each key is written as an XML file of its own in the
 * roaming storage folder's persistent state subfolder. Reading a value as another type than it was
 * stored with, or a value never stored, gives false.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using SetACL_Studio.Resources;

namespace SetACL_Studio.Helpers
{
    public class SerializableDataContainer
    {
        public static readonly SerializableDataContainer Instance = new SerializableDataContainer();

        readonly object _fileLock = new object();

        private SerializableDataContainer()
        {
        }

        private static string GetFileName(SerializationKeys key)
        {
            return Path.Combine(FileSystemHelpers.GetRoamingStorageFolder(), Constants.SerializationSubfolder, key + ".xml");
        }

        /// <summary>
        /// Writes the value under the key, replacing what was stored before.
        /// </summary>
        public void StoreData(SerializationKeys key, object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            string fileName = GetFileName(key);
            lock (_fileLock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                using (var stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(value.GetType()).Serialize(stream, value);
                }
            }
        }

        /// <summary>
        /// Reads the value stored under the key.
        /// </summary>
        /// <param name="suppressErrors">When true, a file that cannot be read as T gives false
        /// instead of an exception.</param>
        /// <returns>True if a value was found and read.</returns>
        public bool RetrieveData<T>(SerializationKeys key, out T value, bool suppressErrors)
        {
            value = default(T);
            string fileName = GetFileName(key);
            lock (_fileLock)
            {
                if (!File.Exists(fileName))
                    return false;

                try
                {
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        value = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                    }
                    return true;
                }
                catch (Exception) when (suppressErrors)
                {
                    value = default(T);
                    return false;
                }
            }
        }
    }
}
