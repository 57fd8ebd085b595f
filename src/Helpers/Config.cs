/*
 * The display settings the user chose in the View menu, as SDEditorViewModel stored them last.
 */
using SetACL_Studio.ACLEditor.Models;

namespace SetACL_Studio.Helpers
{
    public class Config
    {
        /// <summary>
        /// Normal when none was stored.
        /// </summary>
        public LevelOfDetail LevelOfDetail
        {
            get
            {
                LevelOfDetail levelOfDetail;
                if (!SerializableDataContainer.Instance.RetrieveData<LevelOfDetail>(SerializationKeys.ACLEditorViewModel_LevelOfDetail, out levelOfDetail, true))
                    return LevelOfDetail.Normal;
                return levelOfDetail;
            }
        }

        /// <summary>
        /// False when none was stored.
        /// </summary>
        public bool HideInherited
        {
            get
            {
                bool hideInherited;
                return SerializableDataContainer.Instance.RetrieveData<bool>(SerializationKeys.ACLEditor_HideInherited, out hideInherited, true) && hideInherited;
            }
        }
    }
}
