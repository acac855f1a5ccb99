/*
 * Bundles DMS info, download DMS info and an error message.
 */
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class FileManagerRequestModel
    {
        public DmsInfo DmsInfo { get; set; }

        public DownloadDmsInfo DownloadDmsInfo { get; set; }

        public ErrorMessage ErrorMessage { get; set; }
    }
}
