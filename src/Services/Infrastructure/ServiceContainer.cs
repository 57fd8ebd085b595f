/*
 * The process-wide register of services: one instance per contract type.
 */
using System;
using System.Collections.Generic;

namespace SetACL_Studio.Services.Infrastructure
{
    public class ServiceContainer
    {
        public static readonly ServiceContainer Instance = new ServiceContainer();

        readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        private ServiceContainer()
        {
        }

        public void AddService<TServiceContract>(TServiceContract implementation) where TServiceContract : class
        {
            lock (_services)
            {
                _services[typeof(TServiceContract)] = implementation;
            }
        }

        /// <summary>
        /// Returns null when no service was added for the contract.
        /// </summary>
        public TServiceContract GetService<TServiceContract>() where TServiceContract : class
        {
            lock (_services)
            {
                object service;
                _services.TryGetValue(typeof(TServiceContract), out service);
                return service as TServiceContract;
            }
        }
    }
}
