using TableObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;

namespace VELTATIA.TRS.API.eCTD.Plugin
{
    /// <summary>
    /// Object types of the granted privilege rows (column objecttype); the values are those of the DB tables' ObjectType.
    /// </summary>
    public enum DataObjectTypes
    {
        Application = TableObjectType.Application,
        RegionalKey = TableObjectType.Region
    }
}
