/*
 * Contract for searching a tree of ObjectBaseViewModel nodes for a pattern.
 */
using SetACL_Studio.ExplorerTreeView.ViewModels;

namespace SetACL_Studio.Attached_Behaviors
{
    public interface ISearchableTree
    {
        /// <summary>
        /// Both indexes are passed by ref, so the implementer can hand updated values back.
        /// </summary>
        ObjectBaseViewModel SearchTreeVertically(ObjectBaseViewModel startNode, string searchPattern, ref int topLevelIndex, ref int treePositionMatching);
    }
}
