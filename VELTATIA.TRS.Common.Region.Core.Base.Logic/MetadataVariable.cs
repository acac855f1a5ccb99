using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class MetadataVariable : Common.Core.Logic.MetadataVariable
    {
        /// <summary>
        /// Default node group sort order for each region
        /// </summary>
        /// <param name="templateNodeId">template node id</param>
        /// <returns></returns>
        protected virtual double GetDefaultNodeGroupSortOrder(string templateNodeId)
        {
            return 0;
        }

        /// <summary>
        /// Get new node group sort order base on node group sort order
        /// </summary>
        /// <param name="parentNodeGroup">
        /// parent node group</param>
        /// <param name="templateNodeId">template node id</param>
        /// <returns></returns>
        public virtual double GetNewNodeGroupSortOrder(INodeGroup parentNodeGroup, string templateNodeId)
        {
            var d = 0d;
            if (parentNodeGroup == null || String.IsNullOrEmpty(templateNodeId)) return d;

            IEnumerable<INodeGroup> sameTemplateNodeGroups = parentNodeGroup.NodeGroups.Cast<INodeGroup>()
                                                                .Where(ng => String.Compare(ng.Template.Name, templateNodeId, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (sameTemplateNodeGroups == null || !sameTemplateNodeGroups.Any())
            {
                return GetDefaultNodeGroupSortOrder(templateNodeId);
            }

            var lastSortOrder = sameTemplateNodeGroups.Max(ng => ng.SortOrder);
            d = (lastSortOrder + GetDefaultNodeGroupSortOrder(templateNodeId) + 1) / 2;
            return d;

        }
    }
}
