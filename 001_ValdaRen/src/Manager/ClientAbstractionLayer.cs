using System;
using ValdaRen.Helpers;
using ValdaRen.Manager.ClientManager;

namespace ValdaRen.Manager
{
    /// <summary>
    /// Hands out the one client configuration manager that the views and view models work through.
    /// </summary>
    public sealed class ClientAbstractionLayer
    {
        private static readonly Lazy<ClientAbstractionLayer> CAbstractionLayer =
            new Lazy<ClientAbstractionLayer>(() => new ClientAbstractionLayer());

        /// <summary>
        /// Built once, so the login provider chosen by its constructor stays the same for
        /// InitializeLogin and the later Login call.
        /// </summary>
        private readonly Lazy<ClientConfigurationManager> defaultClient =
            new Lazy<ClientConfigurationManager>(() => new ClientConfigurationManager(StringConstants.loginFlowType));

        private ClientAbstractionLayer()
        {
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <returns>The instance.</returns>
        public static ClientAbstractionLayer Instance()
        {
            return CAbstractionLayer.Value;
        }

        /// <summary>
        /// Gets the default client.
        /// </summary>
        /// <returns>The client configuration manager.</returns>
        public IClientConfigurationManager GetDefaultClient()
        {
            return defaultClient.Value;
        }
    }
}
