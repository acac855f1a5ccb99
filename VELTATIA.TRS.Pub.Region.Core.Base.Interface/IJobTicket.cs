/*
 * Builds a print job ticket. ResetJobTicket sets the job name, page size, plex mode and unit. The
 * Insert methods add tabs, covers and slip sheets at given page numbers, and GenerateJobTicket
 * writes the ticket to a file. Each step reports success as a bool.
 */
using System.Collections;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Common.Core.Interface;

using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IJobTicket
    {
        string Processor { get; }
        IList Printers { get; }
        bool PdfBase { get; }
        bool UseAgent { get; }
        IJobAttributes Attributes { get; }

        bool ResetJobTicket(string jobName, int pageSizeX, int pageSizeY, PlexVersion plex, string unit, IJob job);

        bool InsertTab(int pageNum, int pageSizeX, int pageSizeY, int paperWeight);

        /// <summary>
        /// This overload also takes a tab position count.
        /// </summary>
        bool InsertTab(int pageNum, int pageSizeX, int pageSizeY, int tabPosCount, int paperWeight);

        bool InsertCover(int pageNum, int pageSizeX, int pageSizeY, int paperWeight);

        bool InsertSlipSheet(string sheetColor, int pageNum, int pageSizeX, int pageSizeY, int paperWeight);

        bool GenerateJobTicket(string filePath);

        /// <summary>
        /// This overload also takes the path of a PDF.
        /// </summary>
        bool GenerateJobTicket(string pdfPath, string filePath);
    }
}
