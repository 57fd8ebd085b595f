/*
 * The printers of a computer as root leaves of the explorer tree, read through winspool's
 * EnumPrinters from the local print server or the one of a remote computer. The path of a printer is its name;
 * FullPath adds "\\PC\" for a remote computer. A print server that cannot be reached is logged and
 * gives no printers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using SetACL_Studio.Helpers;
using SetACL_Studio.Models;
using SetACL_Studio.Resources;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class PrinterObject : ObjectBase
    {
        private const uint PRINTER_ENUM_LOCAL = 0x2;
        private const uint PRINTER_ENUM_NAME = 0x8;
        private const uint PRINTER_ATTRIBUTE_SHARED = 0x8;
        private const int ERROR_INSUFFICIENT_BUFFER = 122;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct PRINTER_INFO_2
        {
            public string pServerName;
            public string pPrinterName;
            public string pShareName;
            public string pPortName;
            public string pDriverName;
            public string pComment;
            public string pLocation;
            public IntPtr pDevMode;
            public string pSepFile;
            public string pPrintProcessor;
            public string pDatatype;
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public uint Attributes;
            public uint Priority;
            public uint DefaultPriority;
            public uint StartTime;
            public uint UntilTime;
            public uint Status;
            public uint cJobs;
            public uint AveragePPM;
        }

        [DllImport("winspool.drv", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool EnumPrinters(uint flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

        public PrinterObject(String remoteComputer, String printerName, IconTypes iconType)
            : base(remoteComputer, printerName, iconType, ObjectTypes.Printers, false, true)
        {
        }

        public override String Name
        {
            get
            {
                return this.Path;
            }
        }

        /// <summary>
        /// The printers installed on the computer (not its connections to other computers'
        /// printers), Printer_Shared for the shared ones.
        /// </summary>
        public static List<ObjectBase> GetRootObjects(String remoteComputer)
        {
            List<ObjectBase> rootObjects = new List<ObjectBase>();

            // Locally the installed printers; on a remote computer the ones installed there.
            uint flags = PRINTER_ENUM_LOCAL;
            string server = null;
            if (!String.IsNullOrEmpty(remoteComputer))
            {
                flags |= PRINTER_ENUM_NAME;
                server = @"\\" + remoteComputer.TrimStart('\\');
            }

            uint needed;
            uint returned;
            IntPtr buffer = IntPtr.Zero;
            int error = 0;
            try
            {
                // The first call only asks for the size of the buffer.
                if (!EnumPrinters(flags, server, 2, IntPtr.Zero, 0, out needed, out returned))
                {
                    error = Marshal.GetLastWin32Error();
                    if (error == ERROR_INSUFFICIENT_BUFFER)
                    {
                        buffer = Marshal.AllocHGlobal((int)needed);
                        error = EnumPrinters(flags, server, 2, buffer, needed, out needed, out returned) ? 0 : Marshal.GetLastWin32Error();
                    }
                }

                if (error == 0)
                {
                    int size = Marshal.SizeOf(typeof(PRINTER_INFO_2));
                    for (int i = 0; i < returned; i++)
                    {
                        PRINTER_INFO_2 printer = (PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(buffer.ToInt64() + (long)i * size), typeof(PRINTER_INFO_2));
                        // A remote server gives "\\PC\Printer"; the path is the printer's own name.
                        string name = FileSystemHelpers.GetLastPathElement(printer.pPrinterName);
                        rootObjects.Add(new PrinterObject(remoteComputer, name, ((printer.Attributes & PRINTER_ATTRIBUTE_SHARED) != 0) ? IconTypes.Printer_Shared : IconTypes.Printer));
                    }
                }
            }
            finally
            {
                if (buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            if (error != 0)
            {
                string computer = String.IsNullOrEmpty(remoteComputer) ? Environment.MachineName : remoteComputer;
                App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Warning, EventIDs.PrintServerError_2var, new string[] { computer, new Win32Exception(error).Message }));
            }
            return rootObjects;
        }
    }
}
