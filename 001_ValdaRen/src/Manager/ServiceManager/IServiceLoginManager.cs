namespace ValdaRen.Manager.ServiceManager
{
    /// <summary>
    /// Login part of the service configuration; RefreshToken is declared in IServiceConfigurationManager.
    /// </summary>
    public interface IServiceLoginManager
    {
    }
}
