/*
 * Holds a table's ID, volume ID, a double sort order, tree level, name, generated and rendered
 * flags, and its type, level and colour as strings.
 */
namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableViewModel
    {
        public long Id { get; set; }
        public long VolumeId { get; set; }
        public double SortOrder { get; set; }
        public int TreeLevel { get; set; }
        public string TableName { get; set; }
        public bool IsGenerated { get; set; }
        public bool IsRendered { get; set; }
        public string TableType { get; set; }
        public string Level { get; set; }
        public string Color { get; set; }
    }
}
