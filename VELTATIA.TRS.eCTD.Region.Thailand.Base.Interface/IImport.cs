/*
 * Gives the Thailand region an IImport that inherits the core contract unchanged.
 */
namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface
{
    public interface IImport : VELTATIA.TRS.eCTD.Region.Core.Base.Interface.IImport
    {
    }
}
