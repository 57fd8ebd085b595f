/*
 * Keys under which settings are stored: main window position and sizes, column widths of the app
 * log and the ACL editor, autocomplete caches, the selected and top-level explorer nodes, and ACL
 * editor options.
 */
namespace SetACL_Studio.Helpers
{
    public enum SerializationKeys
    {
        /// <summary>
        /// Undefined is zero, the value of an unassigned key.
        /// </summary>
        Undefined,
        EnterComputerNameViewModel_autocompleteCache,
        MainWindow_position,
        MainWindow_position_2,
        MainWindow_AppLogHeight,
        MainWindow_AppLog_Column0Width,
        MainWindow_AppLog_Column1Width,
        MainWindow_AppLog_Column2Width,
        MainWindow_AppLog_Column3Width,
        MainWindow_SystemExplorerWidth,
        SystemExplorerViewModel_selectedItem,
        SystemExplorerViewModel_topLevelNodes,
        ACLEditor_ACEs_Column0Width,
        ACLEditor_ACEs_Column1Width,
        ACLEditor_ACEs_Column2Width,
        ACLEditor_ACEs_Column3Width,
        ACLEditor_ACEs_Column4Width,
        ACLEditorViewModel_LevelOfDetail,
        ACLEditorViewModel_ownerAutocompleteCache,
        ACLEditorViewModel_ACLType,
        ACLEditor_HideInherited
    }
}
