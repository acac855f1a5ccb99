using VELTATIA.TRS.Viewer.Entity.Constant;

namespace VELTATIA.TRS.Viewer.Entity.Report
{
    /// <summary>
    /// The product whose privileges a report reads (the module key of the privilege entries).
    /// </summary>
    public enum Application : long
    {
        Viewer = ProductKey.VIEWER
    }
}
