/*
 * Copies the reference key, bookmark levels and go-to level of a table content source, and wraps
 * its PDF and Word renditions in DmsRenditionModel.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models {
    public class TableContentModel {
        public string BookmarkLevels { get; set; }
        public long ReferenceObjectKey { get; set; }
        public int GoToLevel { get; set; }

        public DmsRenditionModel PdfDocument { get; set; }
        public DmsRenditionModel WordDocument { get; set; }
        public TableContentModel() {
        }

        /// <summary>
        /// tableContent must be non-null. A missing PDF or Word rendition leaves that property null
        /// instead of wrapping a null.
        /// </summary>
        public TableContentModel(ITableContent tableContent) {
            ReferenceObjectKey = tableContent.ReferenceObjectKey;
            BookmarkLevels = tableContent.BookmarkLevels;
            GoToLevel = tableContent.GoToLevel;
            if (tableContent.PdfDocument != null) {
              PdfDocument = new DmsRenditionModel(tableContent.PdfDocument);
            }

            if (tableContent.WordDocument != null) {
                WordDocument = new DmsRenditionModel(tableContent.WordDocument);
            }
        }

    }
}
