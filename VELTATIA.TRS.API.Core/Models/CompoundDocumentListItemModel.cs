/*
 * One row of a compound document listing: object id, name, rendition, level, PDF availability, the
 * underlying DMS file, a primary-rendition flag and the version label.
 */
namespace VELTATIA.TRS.API.Core.Models
{
    public class CompoundDocumentListItemModel
    {
        public string ObjectId { get; set; }

        public string Name { get; set; }

        public string Rendition { get; set; }
        public int Level { get; set; }

        public bool PdfAvailable { get; set; }

        public DmsFileModel DmsFile { get; set; }

        public bool IsPrimaryRendition { get; set; }

        public string VersionLabel { get; set; }
    }
}
