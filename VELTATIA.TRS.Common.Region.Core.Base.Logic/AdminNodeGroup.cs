/*
 * Thin region-level subclass of the core AdminNodeGroup that adds nothing and only passes its
 * optional node group through to the base constructor.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Core.Interface;


namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
	/// <summary>
	/// Summary description for AdminNodeGroup.
	/// </summary>
	public class AdminNodeGroup: VELTATIA.TRS.Common.Core.Logic.AdminNodeGroup 
	{
        public AdminNodeGroup()
		{
            
		}

        public AdminNodeGroup(INodeGroup nodeGroup)
            : base(nodeGroup)
		{
		}

	}
}
