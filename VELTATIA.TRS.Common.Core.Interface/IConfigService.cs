namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// The configuration service a service helper hands out (IServiceHelper.ConfigService).
    /// Callers read configuration values through IConfig.
    /// </summary>
    public interface IConfigService
    {
    }
}
