/*
 * Pairs a table name with its numeric ID.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableNameModel
    {
        public string TableName { get; set; }
        public long ID { get; set; }
    }
}
