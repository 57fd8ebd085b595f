/*
 * Kinds of change that can be undone: a security descriptor edit, a rename, a create or a delete.
 */
namespace SetACL_Studio.Models
{
    public enum UndoAction { SD, Rename, Create, Delete }
}
