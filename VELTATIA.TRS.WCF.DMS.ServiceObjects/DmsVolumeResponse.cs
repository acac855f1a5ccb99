/*
 * Returns one DmsVolume, named through an alias for the domain type, as Result; the parameterless
 * constructor leaves it null.
 */
using System.Xml.Serialization;
using DmsVolumeDom = VELTATIA.TRS.WCF.DMS.Domain.DmsVolume;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsVolumeResponse : ResponseBase
	{
		public DmsVolumeDom Result	{ get; set; }

		public DmsVolumeResponse() : base()
		{
			
		}

		public DmsVolumeResponse(DmsVolumeDom res) : this()
		{
			Result = res;
		}
	}
}
