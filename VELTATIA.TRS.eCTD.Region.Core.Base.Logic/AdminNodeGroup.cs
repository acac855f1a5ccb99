/*
 * Abstract admin node group for the eCTD region that extends the common-region version with an
 * injectable metadata factory and forwards construction to it.
 */
using VELTATIA.TRS.Common.Core.Interface;
using System;
using Unity;
using Unity.Strategies;
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class AdminNodeGroup : VELTATIA.TRS.Common.Region.Core.Base.Logic.AdminNodeGroup
    {
        /// <summary>
        /// Unity fills this by property injection; callers invoke it to obtain metadata objects.
        /// </summary>
        [Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IMetaData> GetMetaData { get; set; }

        protected AdminNodeGroup()
        {

        }

        protected AdminNodeGroup(VELTATIA.TRS.Common.Core.Interface.INodeGroup nodeGroup)
            : base(nodeGroup)
        {

        }
    }
}
