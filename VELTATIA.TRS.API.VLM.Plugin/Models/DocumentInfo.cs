using System.Collections.Generic;

namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// Result of a document fetch: where the document lives, a success flag and the collected
    /// messages.
    /// </summary>
    public class DocumentInfo
    {
        public string Dms { get; set; }

        public string Volume { get; set; }

        public string InitialID { get; set; }

        public string Version { get; set; }

        public string ContentType { get; set; }

        public string FullPath { get; set; }

        public bool IsSuccessed { get; set; }

        /// <summary>
        /// Begins as an empty list, never null, so callers can add messages at once.
        /// </summary>
        public List<string> Messages { get; set; }

        public DocumentInfo()
        {
            Messages = new List<string>();
        }
    }
}
