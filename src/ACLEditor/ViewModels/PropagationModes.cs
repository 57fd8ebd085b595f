/*
 * Lists the choices for which objects an ACE applies to, grouped by object kind: files and
 * folders, registry keys, WMI namespaces, printers, shares and services.
 */
namespace SetACL_Studio.ACLEditor.ViewModels
{
    public enum PropagationModes
    {
        /// <summary>
        /// Undefined is zero, so it is the value of an unassigned field of this type.
        /// </summary>
        Undefined,     
        ACE_AppliesTo_File_ThisFolderOnly,
        ACE_AppliesTo_File_ThisFolderAndSubfolders,
        ACE_AppliesTo_File_SubfoldersOnly,
        ACE_AppliesTo_File_ThisFolderAndFiles,
        ACE_AppliesTo_File_FilesOnly,
        ACE_AppliesTo_File_ThisFolderSubfoldersAndFiles,
        ACE_AppliesTo_File_SubfoldersAndFilesOnly,
        ACE_AppliesTo_Registry_ThisKeyOnly,
        ACE_AppliesTo_Registry_ThisKeyAndSubkeys,
        ACE_AppliesTo_Registry_SubkeysOnly,
        ACE_AppliesTo_WMI_ThisNamespaceOnly,
        ACE_AppliesTo_WMI_ThisNamespaceAndSubnamespaces,
        ACE_AppliesTo_WMI_SubnamespacesOnly,
        ACE_AppliesTo_Printer_ThisPrinter,
        ACE_AppliesTo_Printer_DocumentsOnly,
        ACE_AppliesTo_Printer_ThisPrinterAndDocuments,
        ACE_AppliesTo_Printer_SubcontainersOnly,
        /// <summary>
        /// Shares and services each have a single choice, the object itself.
        /// </summary>
        ACE_AppliesTo_Share_ShareOnly,
        ACE_AppliesTo_Service_ServiceOnly,
    }
}
