/*
 * Exposes the name an item is matched against during keyboard navigation.
 */
namespace SetACL_Studio.Attached_Behaviors
{
    public interface ISearchableProperty
    {
        string KeyboardNavigationName { get; }
    }
}
