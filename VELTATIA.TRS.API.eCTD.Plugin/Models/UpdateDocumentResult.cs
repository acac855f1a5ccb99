/*
 * Outcome of updating one leaf: its id, name and folder title, an update message, a description
 * with its parameter list, an ErrorMessage and a separate success flag.
 */
#region

using System.Collections.Generic;
using VELTATIA.TRS.API.Core.Models;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class UpdateDocumentResult
    {
        public string LeafID { get; set; }
        public string LeafName { get; set; }
        public string FolderTitle { get; set; }
        public string UpdateMessage { get; set; }
        public string Description { get; set; }
        public List<string> DescriptionParams { get; set; }
        public ErrorMessage ErrorMessage { get; set; }
        public bool IsSuccess { get; set; }
    }
}
