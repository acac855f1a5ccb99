/*
 * Holds the list of per-table option items; the parameterless constructor leaves Tables null.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableOptionModel

    {
        public List<TableOptionItemModel> Tables { get; set; }

        public TableOptionModel()
        {

        }
        
        public TableOptionModel(List<TableOptionItemModel> tables)
        {
            Tables = tables;
        }
    }


}
