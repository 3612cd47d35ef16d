/*
 * Holds a shared network timeout of 30000 milliseconds, that is, 30 seconds.
 */
namespace ValdaRen.Manager.ServiceManager
{
    public class ServiceConstants
    {
        #region network timeout
        public const int NETWORK_TIMEOUT_MS = 30000;
        #endregion
    }
}
