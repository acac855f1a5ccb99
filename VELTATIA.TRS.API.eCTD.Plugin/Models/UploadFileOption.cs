/*
 * Placement options for an uploaded file: a flag for inserting before, an InsertCriteria, the
 * chosen Operation, and whether to inherit the title.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class UploadFileOption
    {
        public bool IsInsertBefore { get; set; }
        public InsertCriteria InsertCriteria { get; set; }
        public Operation SelectedOperation { get; set; }
        public bool InheritTitle { get; set; }
    }
}
