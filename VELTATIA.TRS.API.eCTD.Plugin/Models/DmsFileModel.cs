using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The DMS file a lifecycle entry points to.
    /// </summary>
    public class DmsFileModel
    {
        public string InitialID { get; set; }
        public string VolumeName { get; set; }
        public IList<string> Versions { get; set; }
        public string ContentType { get; set; }
        public string DmsRepositoryName { get; set; }
    }
}
