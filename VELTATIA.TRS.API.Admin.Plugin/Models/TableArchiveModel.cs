using System.Collections.Generic;
using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// Request body of the table archive: which kinds of deleted items to move to the archive
    /// tables. ResultMessage carries one message per archived kind back to the client.
    /// </summary>
    public class TableArchiveModel
    {
        public bool ArchiveHyperlinks { get; set; }
        public bool ArchiveBookmarks { get; set; }
        public bool ArchiveAnnotations { get; set; }
        public IList<ErrorMessage> ResultMessage { get; set; } = new List<ErrorMessage>();
    }
}
