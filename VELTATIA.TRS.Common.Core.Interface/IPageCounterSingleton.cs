/*
 * Declares shared page-counting state: Hashtables for volume page counts and section page numbers,
 * settable counters for publication, volume, PDF, module and link pages, volume and module-volume
 * numbers, the current volume id, and an Initialize call.
 */
using System.Collections;

namespace VELTATIA.TRS.Common.Core.Interface
{
    public interface IPageCounterSingleton
    {
        Hashtable VolumePageCounts { get; set; }
        Hashtable SectionPageNumbers { get; set; }

        int StaticModuleNumber { get; set; }

        int PubPageNumStatic { get; set; }
        int VolPageNumStatic { get; set; }
        int VolPageCountStatic { get; set; }
        int PdfPageNumStatic { get; set; }
        int ModPageNumStatic { get; set; }
        int LinkPageCountStatic { get; set; }

        int VolumeNumStatic { get; set; }
        int ModVolNumStatic { get; set; }

        long CurVolId { get; set; }

        void Initialize();

    }
}
