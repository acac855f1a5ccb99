// Stand-in for the PDF library's XOD export (the format of another vendor's web viewer), which is not
// served: it converts nothing and refuses every document.
using System;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.PDF.Vlm.Models;

namespace VELTATIA.TRS.Common.PDF.Library
{
    /// <summary>
    /// Converts an open PDF document to XOD, its links drawn as the preferences set them.
    /// </summary>
    public class XodConverter
    {
        public object Convert(IDocument2 document, PreferenceInfoModel preferenceInfo, bool isMigrate, bool isConvertVirtualBookmark)
        {
            throw new NotSupportedException("Conversion to XOD is not supported by the PDF library stand-in.");
        }
    }
}
