/*
 * Tree node whose children are nodes of the same type, so summaries can nest to any depth;
 * Children stays null until set.
 */
#region

using VELTATIA.TRS.API.Core.Models;
using System.Collections.Generic;

#endregion

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class SummaryNodeModel : ModelBase
    {
        public string Text { get; set; }
        public IList<SummaryNodeModel> Children { get; set; }
    }
}
