/*
 * Names the items whose change can be reported: owner, DACL and SACL protection, and the ACL.
 */
namespace SetACL_Studio.Helpers
{
    public enum ObservableItem { SD_Owner, SD_DACL_IsProtected, SD_SACL_IsProtected, ACL_Changed }
}
