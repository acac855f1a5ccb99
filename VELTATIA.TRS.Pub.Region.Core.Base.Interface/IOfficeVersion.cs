using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// The installed Microsoft Office releases and the Word program path.
    /// </summary>
    public interface IOfficeVersion
    {
        OfficeType WordVersion { get; }
        OfficeType ExcelVersion { get; }
        OfficeType PowerPointVersion { get; }
        string WordVersionEXEPath { get; }
        OfficeType GetOfficeTypeFromName(string name);
    }
}
