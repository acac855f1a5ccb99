/*
 * Integration modes; TRS (0) is the value of an unset field.
 */
namespace VELTATIA.TRS.Viewer.Entity
{
    public enum EctdIntegrationMode
    {
        TRS = 0,
        ViewerStandalone = 1,
        Integration = 2
    }
}
