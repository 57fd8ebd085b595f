/*
 * Defines the kinds of objects the explorer tree holds and the icons its nodes can show.
 */
namespace SetACL_Studio.ExplorerTreeView.Models
{
    /// <summary>
    /// WMI is fixed at 11, leaving 7 to 10 without a name, and its number does not shift if members
    /// are inserted before it.
    /// </summary>
    public enum ObjectTypes { Undefined, Filesystem, Services, Printers, Registry, Shares, Virtual, WMI = 11 }

    public enum IconTypes
    {
        Undefined,
        File,
        Folder,
        Folder_Link,
        Printer,
        Printer_Shared,
        Service,
        Service_Running,
        Service_Stopped,
        Share,
        FileSystem,
        Registry,
        RegistryHive,
        RegistryKey,
        Drive,
        Drive_Network,
        Drive_CDROM,
        Drive_Removable,
        Computer,
        Computer_Network,
        WMI
    }
}
