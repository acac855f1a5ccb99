/*
 * Submission node under an application, linked back by ApplicationId; visible and flagged as
 * submission by default, with its metadata-name entries in a list that starts empty.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSSubmissionModel
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string ApplicationId { get; set; }
        
        public bool Visible { get; set; } = true;

        public bool IsSubmission { get; set; } = true;

        public List<NeeSMetaDataNameModel> Children { get; set; } = new List<NeeSMetaDataNameModel>();
    }
}
