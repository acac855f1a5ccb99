/*
 * Holds page, volume and module counters, with hashtables for section page numbers and volume page
 * counts. Initialize has to be called before use: it zeroes the counters, sets CurVolId to -1 and
 * creates empty hashtables, which stay null until then.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
    public class PageCounterSingleton : IPageCounterSingleton
    {
        public Hashtable VolumePageCounts { get; set; }
        public Hashtable SectionPageNumbers { get; set; }
        public int StaticModuleNumber { get; set; }
        public int PubPageNumStatic { get; set; }
        public int VolPageNumStatic { get; set; }
        public int VolPageCountStatic { get; set; }
        public int PdfPageNumStatic { get; set; }
        public int ModPageNumStatic { get; set; }
        public int LinkPageCountStatic { get; set; }
        public int VolumeNumStatic { get; set; }
        public int ModVolNumStatic { get; set; }
        public long CurVolId { get; set; }
        
        /// <summary>
        /// StaticModuleNumber is not reset here and keeps its value across calls.
        /// </summary>
        public void Initialize()
        {
            PubPageNumStatic = 0;
            VolPageNumStatic = 0;
            VolPageCountStatic = 0;
            PdfPageNumStatic = 0;
            ModPageNumStatic = 0;
            LinkPageCountStatic = 0;
            CurVolId = -1;
            VolumeNumStatic = 0;
            ModVolNumStatic = 0;
            SectionPageNumbers = new Hashtable();
            VolumePageCounts = new Hashtable();
        }
    }
}
