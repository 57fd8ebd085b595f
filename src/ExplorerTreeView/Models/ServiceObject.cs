/*
 * Turns the Windows services of the local computer or a named computer into root nodes of the
 * explorer tree, one node per service wrapping its ServiceController. A node's Name is its Path,
 * but its FullPath is built from the controller's service name. When enumeration fails, the error
 * goes to the log through App.Messenger and an empty list is returned, so callers need no
 * exception handling.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ServiceProcess;
using SetACL_Studio.Resources;
using SetACL_Studio.Models;

namespace SetACL_Studio.ExplorerTreeView.Models
{
    class ServiceObject : ObjectBase
    {
        private ServiceController _service;

        /// <summary>
        /// A root leaf shown under the service's display name; FullPath uses the service name.
        /// </summary>
        public ServiceObject(String remoteComputer, ServiceController service, IconTypes iconType)
            : base(remoteComputer, service.DisplayName, iconType, ObjectTypes.Services, false, true)
        {
            this._service = service;
        }

        public override String Name
        {
            get
            {
                return this.Path;
            }
        }
        public override String FullPath
        {
            get
            {
                String fullPath = "";
                // Unlike ObjectBase.FullPath, "\\" is always prepended here: computer "PC1" with
                // service "Spooler" gives "\\PC1\Spooler".
                if (!String.IsNullOrEmpty(this.RemoteComputer))
                    fullPath += @"\\" + this.RemoteComputer + @"\";   
                // Needs _service to be set; the name is taken from the controller, not from Path.
                if (!String.IsNullOrEmpty(this._service.ServiceName))
                    fullPath += _service.ServiceName;
                return fullPath;
            }
        }

        public static List<ObjectBase> GetRootObjects(String remoteComputer)
        {
            List<ObjectBase> rootObjects = new List<ObjectBase>();
            ServiceController[] services;
            try
            {
                // A null or empty name means the local computer, handled by the overload that
                // takes no machine name.
                if (String.IsNullOrEmpty(remoteComputer))
                    services = ServiceController.GetServices();
                else
                    services = ServiceController.GetServices(remoteComputer);
            }
            catch (ArgumentException)
            {
                // An ArgumentException is logged at Info severity as computer not found, with the
                // given name as its single substitution.
                App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Info, EventIDs.ComputerNotFound_1var, new string[] { remoteComputer }));
                return rootObjects;
            }
            catch (Win32Exception ex)
            {
                // A Win32Exception is logged as an internal error that includes the computer name
                // and the exception message.
                App.Messenger.NotifyColleagues(Constants.MessageIds.LogMessage, new LogItem(LogSeverities.Error, EventIDs.InternalError_1var, new string[] { "API error while retrieving the services on computer '" + remoteComputer + "': " + ex.Message }));
                return rootObjects;
            }

            foreach (ServiceController service in services)
            {
                IconTypes iconType = IconTypes.Service;
                // Only Running and Stopped get their own icons; any other status keeps the plain
                // service icon.
                if (service.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    iconType = IconTypes.Service_Running;
                else if (service.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                    iconType = IconTypes.Service_Stopped;

                rootObjects.Add(new ServiceObject(remoteComputer, service, iconType));
            }
            return rootObjects;
        }
    }
}
