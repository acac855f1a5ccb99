/*
 * Read-only flags that decide whether new-version and PDF-rendition indicators are shown, set
 * separately for eCTD and publishing.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IPreferenceSettings
    {
        bool EctdShowNewVersionIndicator { get; }
        bool EctdShowPdfRenditionIndicator { get; }
        bool PubShowNewVersionIndicator { get; }
        bool PubShowPdfRenditionIndicator { get; }
    }
}
