using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public partial class PageCounter
    {
        /// <summary>
        /// A counter for the node, taking the running page and volume numbers current in the
        /// singleton; the node's document starts at its own page 1, after the pages skipped before
        /// its start page. The region's counter also resolves the node's DMS file.
        /// </summary>
        public virtual IPageCounter CreatePageCounter(IPubNode node, DictionaryBase pageCounterMap, IJob job)
        {
            PageCounter pC = (PageCounter)GetPageCounterService();

            pC.PageCounterMap = pageCounterMap;
            pC.PubNode = node;
            pC.Job = job;

            pC.PubPageNum = PageCounterSingleton.PubPageNumStatic;
            pC.VolumePageNum = PageCounterSingleton.VolPageNumStatic;
            pC.PdfPageNum = PageCounterSingleton.PdfPageNumStatic;
            pC.ModulePageNum = PageCounterSingleton.ModPageNumStatic;
            pC.LinkPageCounter = PageCounterSingleton.LinkPageCountStatic;
            pC.SectionPageNum = GetSectionPageNumber(node);

            pC.DocPageCount = node.PageCount;
            pC.DocPageStarter?.Add(node.ID, 1);
            IDocument document = node.GetDocument();
            pC.DocPageOffset = document != null ? Math.Max(document.StartPage - 1, 0) : 0;

            pC.VolumeNumber = PageCounterSingleton.VolumeNumStatic;
            pC.ModuleNum = PageCounterSingleton.StaticModuleNumber;
            pC.ModuleVolumeNumber = PageCounterSingleton.ModVolNumStatic;
            return pC;
        }

        /// <summary>
        /// Copies the counter's DMS file, in the content type of the document's rendition, to a
        /// publisher temp file named with the volume's extension for it; empty when the counter has
        /// no DMS file. The region's counter resolves the file through the user's DMS mapping.
        /// </summary>
        protected virtual string GetTempFile(IDocument document)
        {
            if (DmsFile == null)
                return string.Empty;

            string contentType = document.DmsRendition?.ContentType ?? DmsFile.ContentType;
            using (LogTimerFactory.DMSTimer(Log, "GetTempFile"))
            using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
            {
                string tempFile = GetPublisherTempFilePath(dmsMetaRepository.VolumeContentType2DosExt(DmsFile.Volume, contentType));
                dmsMetaRepository.FileGetFileWithContentType(DmsFile, contentType, tempFile);
                return tempFile;
            }
        }
    }
}
