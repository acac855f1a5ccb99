/*
 * Describes a document placed in a publication: master page and type, page range, PDF page count
 * and rendition. Master page and rendition are wrapped only when present. DmsFile is not set by
 * the constructor.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class DocumentObjectModel : NamedObjectModel
    {
        public MasterPageModel MasterPage { get; set; }
        public MasterPageType MasterPageType { get; set; }
        public int StartPage { get; set; }
        public int EndPage { get; set; }
        public int PdfPageCount { get; set; }
        public DmsFileObjectModel DmsFile { get; set; }

        public DmsRenditionModel DmsRendition { get; set; }
        public DocumentObjectModel()
        {
        }

        public DocumentObjectModel(IDocument document) : base(document)
        {
            // The base constructor set ID from document.ID; this overwrites it with
            // DataModel.DocumentKey, so ID here is the data-model key, not the document's own ID.
            ID = document.DataModel.DocumentKey;
            if (document.MasterPage != null)
            {
                MasterPage = new MasterPageModel(document.MasterPage);
            }
            MasterPageType = document.MasterPageType;
            StartPage = document.StartPage;
            EndPage = document.EndPage;
            PdfPageCount = document.PdfPageCount;
            if (document.DmsRendition != null)
            {
                DmsRendition = new DmsRenditionModel(document.DmsRendition);
            }
        }
    }
}
