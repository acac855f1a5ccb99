using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Job.Interface;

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
    }
}
