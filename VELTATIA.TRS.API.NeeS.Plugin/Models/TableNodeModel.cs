/*
 * Carries a publication ID, a list of node IDs and a TableContentType.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TableNodeModel
    {
        public long PublicationID { get; set; }
        public List<long> NodeIds { get; set; }
        public TableContentType TableContentType { get; set; }
    }
}
