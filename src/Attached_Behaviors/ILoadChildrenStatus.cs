/*
 * Reports how many children have loaded and whether loading has finished.
 */
namespace SetACL_Studio.Attached_Behaviors
{
    public interface ILoadChildrenStatus
    {
        int LoadedChildCount { get; }

        bool LoadChildrenFinished { get; }
    }
}
