/*
 * Application node in the NeeS tree, visible and flagged as application by default, holding its
 * submissions in a list that starts empty.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSApplicationModel
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public string Description { get; set; }

        public bool Visible { get; set; } = true;

        public bool IsApplication { get; set; } = true;

        public List<NeeSSubmissionModel> Children { get; set; } = new List<NeeSSubmissionModel>();
    }
}
