/*
 * Default region flags; both report false unless a subclass overrides them.
 */
namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	public class RegionVesion : eCTD.Region.Core.Base.Interface.IRegionVersion
	{
		public virtual bool IsRegionUs20 { get { return false; } }
		public virtual bool IsRegionUs33 { get { return false; } }
	}
}
