/*
 * Adds a table's type and content type to the named base model, read straight from the source
 * table; the parameterless constructor leaves both at their enum defaults.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableObjectModel : NamedObjectModel
    {
        public TableContentType ContentType { get; set; }
        public TableType TableType { get; set; }
        public TableObjectModel() : base() { }
        public TableObjectModel(ITable table) : base(table)
        {
            TableType = table.TableType;
            ContentType = table.TableContentType;
        }
    }
}
