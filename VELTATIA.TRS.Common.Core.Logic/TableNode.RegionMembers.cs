using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Building a table's entries and putting the generated Word and PDF tables into the DMS is the
    /// region's work: its table node gives these members.
    /// </summary>
    public abstract partial class TableNode
    {
        public abstract CollectionBase GetTableDocumentData(ILogWriter logger, bool display);

        public abstract bool GetTableDocumentData(ILogWriter logger, out ArrayList allNodes, bool keepOmittedNodes);

        public abstract bool UploadPDFTable(string pdfFilePath, DmsFolder outputFolder, DmsFile wordFile, int pages, ILogWriter logWriter);

        public abstract bool UploadWordTable(string wordFilePath, DmsFolder dmsFolder, ref DmsFile wordFile, ILogWriter logWriter);

        public abstract IDmsRendition CreateDmsRendition(DmsFile inFile, int pages);
    }
}
