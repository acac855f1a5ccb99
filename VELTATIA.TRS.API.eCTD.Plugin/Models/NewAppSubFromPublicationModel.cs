/*
 * Request to create an application submission from publications: application ID and name,
 * sequence, ICH and region, status, and the submissions to inherit from. It also carries the
 * rendition type, whether to copy existing virtual links, the publication grid rows and the
 * process number.
 */
using VELTATIA.TRS.eCTD.Core.Base.Model;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class NewAppSubFromPublicationModel
    {
        public long ApplicationID { get; set; }
        public string ApplicationName { get; set; }
        public string Sequence { get; set; }

        public string Ich {get;set;}

        public string Region {get;set;}

        public string SubmissionStatus {get;set;}
        public string ApplicationDescription { get; set; }

        /// <summary>
        /// Submissions are identified here by strings, while ApplicationID is a long.
        /// </summary>
        public string[] InheritFromSubmissions { get; set; }

        public bool EnableToInheritIch { get; set; } = false;

        public int RenditionType { get; set; }
        public bool CopyExistingVirtualLinks { get; set; } = false;

        public PublicationGridView[] Publication {get;set;}
        public int ApplicationProcess { get; set; }

        /// <summary>
        /// Held as a long, not a bool, with zero as the default.
        /// </summary>
        public long IsDetached { get; set; } = 0;

    }
}
