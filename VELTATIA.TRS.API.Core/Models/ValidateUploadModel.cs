using System.Collections.Generic;

namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// The files about to be uploaded into one DMS folder, to find those already there.
    /// </summary>
    public class ValidateUploadModel
    {
        public string FullPath { get; set; }

        public List<ValidateUploadFileModel> Files { get; set; }
    }
}
