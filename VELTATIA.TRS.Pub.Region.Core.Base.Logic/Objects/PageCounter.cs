/*
 * Builds the page counter for one publication node and fetches a node's document into a temp file.
 * CreatePageCounter starts from the counter that GetPageCounterService returns. It fills that
 * counter with the node, map, job and DMS file, then copies the running publication, volume, PDF,
 * module and link page numbers from the static PageCounterSingleton state. It also records the
 * current volume ID there. GetTempFile resolves the user-mapped DMS file and its content type,
 * then downloads the file into a publisher temp path. Both use the lazily created PubDmsHelper.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using System;
using System.Collections;
using log4net;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects
{
    public class PageCounter : VELTATIA.TRS.Common.Core.Logic.PageCounter
    {

        private PubDmsHelper _pubDmsHelper = null;
        /// <summary>
        /// Made once from the injected factory and then reused; it stays null while
        /// CreatePubDmsHelper is not injected.
        /// </summary>
        private PubDmsHelper PubDmsHelper
        {
            get
            {
                if (_pubDmsHelper == null && CreatePubDmsHelper != null)
                    _pubDmsHelper = CreatePubDmsHelper();

                return _pubDmsHelper;
            }
        }

        [Dependency]
        public Func<PubDmsHelper> CreatePubDmsHelper { get; set; }

        /// <summary>
        /// Lets callers overwrite the document page count after creation, which CreatePageCounter
        /// first sets from node.PageCount.
        /// </summary>
        public void SetDocPageCount(int pageCount)
        {
            DocPageCount = pageCount;
        }

        public override IPageCounter CreatePageCounter(IPubNode node, DictionaryBase pageCounterMap, IJob job)
        {
            // Every field set below belongs to this returned counter, not to the instance the
            // method is called on.
            PageCounter pC = GetPageCounterService() as PageCounter;
            int noPages = node.PageCount;

            pC.PageCounterMap = pageCounterMap;
            pC.PubNode = node;
            if (node.Document != null)
            {
                IDmsRendition rendition = node.Document.DmsRendition;
                if(rendition != null && job != null)
                {
                    // The DMS file is resolved only when the node has a document rendition and a
                    // job; otherwise DmsFile is left as the service returned it.
                    pC.DmsFile = PubDmsHelper.GetUserMappingDmsFile(job, rendition);
                }
            }
            pC.Job = job;

            // These running totals are shared static state, so each call continues numbering from
            // wherever the previous node left it.
            pC.PubPageNum = PageCounterSingleton.PubPageNumStatic;
            pC.VolumePageNum = PageCounterSingleton.VolPageNumStatic;
            pC.PdfPageNum = PageCounterSingleton.PdfPageNumStatic;
            pC.ModulePageNum = PageCounterSingleton.ModPageNumStatic;
            pC.LinkPageCounter = PageCounterSingleton.LinkPageCountStatic;

            pC.SectionPageNum = GetSectionPageNumber(node);

            pC.DocPageCount = noPages;
            // Records that this node's document starts at its own page 1.
            pC.DocPageStarter.Add(node.ID, 1);
            if (node.GetDocument() != null)
            {
                // Converts the one-based start page to a zero-based offset, clamped at zero:
                // StartPage 5 gives 4, and StartPage 0 or 1 gives 0.
                pC.DocPageOffset = Math.Max(node.GetDocument().StartPage - 1, 0);
            }
            else
            {
                pC.DocPageOffset = 0;
            }
            pC.VolumeNumber = PageCounterSingleton.VolumeNumStatic;
            pC.ModuleNum = PageCounterSingleton.StaticModuleNumber;
            pC.ModuleVolumeNumber = PageCounterSingleton.ModVolNumStatic;

            // Folder output tracks the node itself as the current volume, while other outputs
            // track the node's volume.
            if (node.Publication.PubOptions.OutputType == OutputType.Folder)
            {
                PageCounterSingleton.CurVolId = node.ID; // <-- to prevent misfire of reset pdf count on new volume
            }
            else
            {
                PageCounterSingleton.CurVolId = node.Volume.ID; // <-- to prevent misfire of reset pdf count on new volume.
                // Reads the shared counters again for non-folder output; this branch assigns
                // ModPageNum rather than ModulePageNum.
                pC.PubPageNum = PageCounterSingleton.PubPageNumStatic;
                pC.VolumePageNum = PageCounterSingleton.VolPageNumStatic;
                pC.PdfPageNum = PageCounterSingleton.PdfPageNumStatic;
                pC.ModPageNum = PageCounterSingleton.ModPageNumStatic;
                pC.LinkPageCounter = PageCounterSingleton.LinkPageCountStatic;
            }
            return pC;
        }

        protected override string GetTempFile(IDocument document)
        {
            try
            {
                // The timer wraps the whole DMS round trip, and the repository is disposed before
                // leaving, including when an error is thrown.
                using (LogTimerFactory.DMSTimer(Log, "GetTempFile"))
                {
                    using (IDmsMetaRepository dmsMetaRepository = ServiceHelper.GetDmsMetaRepository())
                    {
                        IDmsRendition rendition = document.DmsRendition;
                        WCF.DMS.Domain.DmsFile dmsFile = PubDmsHelper.GetUserMappingDmsFile(Job, rendition);
                        string docDosExt = string.Empty;
                        if (dmsFile != null)
                        {
                            // The PDF-specific content type is preferred; a null or blank result
                            // falls back to the rendition's own content type.
                            string contentType = PubDmsHelper.GetPDFContentType(rendition, dmsFile, "");
                            if (StringHelper.IsNullOrEmpty(contentType, true))
                            {
                                contentType = rendition.ContentType;
                            }
                            if (!StringHelper.IsNullOrEmpty(contentType, true))
                            {
                                VELTATIA.TRS.WCF.DMS.Domain.DmsVolume volume = ServiceHelper.DmsManager.GetDmsVolumeFromFullPath(dmsFile.FullPath);
                                // The file extension comes from the volume that holds the file and
                                // from the content type, so the temp file is named for that type.
                                docDosExt = dmsMetaRepository.VolumeContentType2DosExt(volume, contentType);
                                string temppdffile = GetPublisherTempFilePath(docDosExt, null, null);
                                dmsMetaRepository.FileGetFileWithContentType(dmsFile, contentType, temppdffile, null);
                                return temppdffile;
                            }
                        }
                        // Returns an empty string when no mapped file exists or no content type
                        // can be found.
                        return string.Empty;
                    }
                }
            }
            catch (Exception e)
            {
                // The error is logged and then rethrown unchanged.
                if (Log.IsErrorEnabled) Log.Error("GetTempFile threw exception: ", e);
                throw;
            }
        }
    }
}
