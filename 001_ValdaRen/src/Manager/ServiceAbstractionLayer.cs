using System;
using ValdaRen.Manager.ServiceManager;

namespace ValdaRen.Manager
{
    /// <summary>
    /// Hands out the one service configuration manager that calls the server.
    /// </summary>
    public sealed class ServiceAbstractionLayer
    {
        private static readonly Lazy<ServiceAbstractionLayer> SAbstractionLayer =
            new Lazy<ServiceAbstractionLayer>(() => new ServiceAbstractionLayer());

        private readonly Lazy<ServiceConfigurationManager> defaultService =
            new Lazy<ServiceConfigurationManager>(() => new ServiceConfigurationManager());

        private ServiceAbstractionLayer()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static ServiceAbstractionLayer Instance()
        {
            return SAbstractionLayer.Value;
        }

        /// <summary>
        /// Gets the default service.
        /// </summary>
        /// <returns>The service configuration manager.</returns>
        public IServiceConfigurationManager GetDefaultService()
        {
            return defaultService.Value;
        }
    }
}
