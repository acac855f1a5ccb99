/*
 * Returns auto-numbering settings: the per-level formats, how numbering is applied, which node
 * types it covers, and IxntPath.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Enums;
using System.Collections.Generic;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class AutoNumberLoadModel
    {
        public IList<NeeSAutonumberLevelModel> NeeSAutonumberLevelModels { get; set; }

        public AutoNumberApplication Application { get; set; }

        public NodeType[] TypeApplications { get; set; }

        public string IxntPath { get; set; }
    }
}
