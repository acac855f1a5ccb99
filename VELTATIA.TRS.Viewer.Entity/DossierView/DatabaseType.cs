/*
 * Database kinds sent through data contracts; values are distinct except SQLServer, which equals
 * SqlServer (1), so a switch on value treats MSSQL (4) and SqlServer (1) as different cases.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Defines the DBMS types.
    /// </summary>
    [DataContract]
    public enum DatabaseType
    {
        [EnumMember]
        Oracle = 0,

        [EnumMember]
        SqlServer = 1,

        [EnumMember]
        PostgreSql = 2,

        [EnumMember]
        UnKnown = 3,
        [EnumMember]
        MSSQL = 4,
        [EnumMember]
        ORACLE = 5,
        [EnumMember]
        POSTGRES = 7,
        [EnumMember]
        SQLServer = SqlServer
    }
}
