/*
 * Recursive summary node: name, ID and visibility, true by default, with a child list that starts
 * empty.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class NeeSSubSummaryModel
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public bool Visible { get; set; } = true;

        public List<NeeSSubSummaryModel> Children { get; set; } = new List<NeeSSubSummaryModel>();
    }
}
