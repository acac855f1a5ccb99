/*
 * Plain data holder pairing a node group ID with a version string, exposed through IModelBase.
 */
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class ModelBase : IModelBase
    {
		public long NodeGroupID { get ; set;}
		public string Version { get; set ; }
    }
}
