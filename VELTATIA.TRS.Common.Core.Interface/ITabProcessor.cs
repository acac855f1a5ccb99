/*
 * Declares a processor that works on a Word document and shape with font, alignment and position
 * settings. It resolves DMS files for documents, renditions and raw identifiers, and generates a
 * Word tab to a local output path.
 */
using VELTATIA.TRS.Common.Office.Interface.Word;
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Drawing;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface ITabProcessor
    {
        double FontSize { get; }
        string FontName { get; }
        VELTATIA.TRS.Common.Office.Interface.Word.IDocument Document { get; set; }
        /// <summary>
        /// CurrentPosition is settable, while PositionCount is read-only.
        /// </summary>
        int CurrentPosition { get; set; }
        int Alignment { get; }
        int PositionCount { get; }
        IShape Shape { get; }
        Rectangle ShapeRect { get; }

        /// <summary>
        /// CleanUp and Close are separate calls.
        /// </summary>
        void CleanUp();
        void Close();
        bool IsLoggedInAs(DmsVolume volume, string userName);
        string GetPDFContentType(DmsFile file);
        DmsFile GetUserMappingDmsFile(IDmsDocument dmsDoc);
        DmsFile GetUserMappingDmsFile(IDmsRendition dmsRnd);
        DmsFile GetUserMappingDmsFile(IDocument document);
        /// <summary>
        /// The last overload takes every identifying field as a string, including version label and
        /// content type.
        /// </summary>
        DmsFile GetUserMappingDmsFile(string dms, string volume, string fileId, string versionLabel, string contentType);
        void UpdateTabInfo(string tabLabel, int position);
        /// <summary>
        /// Returns a bool for the local output path.
        /// </summary>
        bool GenerateWordTab(string localOutput);
    }
}
