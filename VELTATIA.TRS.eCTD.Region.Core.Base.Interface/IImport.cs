namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    /// <summary>
    /// Imports the regional backbone (m1) of a submission into the application.
    /// </summary>
    public interface IImport : VELTATIA.TRS.eCTD.Core.Interface.Import.IImport
    {
    }
}
