using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.EAEU;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Can be used to received the document path
    /// </summary>
    public class DocumentInfo
    {
        /// <summary>
        /// Can be used to received the document path
        /// </summary>
        public string documentPath { get; set; }

        /// <summary>
        /// Can be used to set the check privilege option
        /// </summary>
        public bool checkPrivilege { get; set; }
    }
}
