using System;
using VELTATIA.TRS.Pub.Framework.Interface.Enums;

namespace VELTATIA.TRS.Pub.Main.Logic
{
    /// <summary>
    /// The publication-from-eCTD options as the worker tests them against the bits of
    /// PubFromEctdOptionBits: a set bit keeps empty outlines, skips documents without a PDF
    /// rendition, or leaves virtual links and bookmarks unmigrated.
    /// </summary>
    [Flags]
    public enum PubFromEctdOption
    {
        REMOVE_EMPTY_OUTLINES = PubFromEctdOptionBits.LeaveEmptyOutline,
        NO_PDF_MIGRATE = PubFromEctdOptionBits.PdfRenditionOnly,
        NO_VLM_MIGRATE = PubFromEctdOptionBits.NotMigrateLinks
    }
}
