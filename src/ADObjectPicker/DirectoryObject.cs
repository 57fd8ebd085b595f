/*
 * DirectoryObject: one object the user selected in the directory object picker, with the
 * attributes the dialog was asked to fetch.
 */
namespace SetACL_Studio.ADObjectPicker
{
    /// <summary>
    /// An object selected in the directory object picker.
    /// </summary>
    public class DirectoryObject
    {
        /// <summary>
        /// Takes the name and the fetched attribute values as the picker returned them.
        /// </summary>
        internal DirectoryObject(string name, object[] fetchedAttributes)
        {
            Name = name;
            FetchedAttributes = fetchedAttributes;
        }

        /// <summary>
        /// The object's relative distinguished name as the picker shows it.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The fetched attribute values, one for each name in AttributesToFetch and in its order;
        /// an attribute the object does not have is null, objectSID is a byte array.
        /// </summary>
        public object[] FetchedAttributes { get; private set; }
    }
}
