/*
 * Registers one new instance each of the modal window service and the e-mail service in the shared
 * ServiceContainer, keyed by their interfaces.
 */
using SetACL_Studio.Services.ModalWindow;
using SetACL_Studio.Services.SendEMail;

namespace SetACL_Studio.Services.Infrastructure
{
    public static class ServiceInjector
    {
        public static void InjectServices()
        {
            ServiceContainer.Instance.AddService<IModalWindowService>(new ModalWindowService());
            ServiceContainer.Instance.AddService<ISendEMailService>(new SendEMailService());
        }
    }
}
