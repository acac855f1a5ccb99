/*
 * Upload payload that pairs a NeeSVDCModel object with its compound document list entries.
 */
using System.Collections.Generic;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Models
{
    public class NeeSUploadCModel
    {
        public NeeSVDCModel NeeSVDCObject { get; set; }

        public IEnumerable<CompoundDocumentListItemModel> CompoundDocumentEntry { get; set; }
    }
}
