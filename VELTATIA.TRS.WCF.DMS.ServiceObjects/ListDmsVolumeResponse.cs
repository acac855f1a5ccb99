/*
 * Returns a list of DmsVolume objects as Result; without the value constructor it stays null until
 * set.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsVolumeResponse : ResponseBase
	{
		public IList<DmsVolume> Result { get; set; }

		public ListDmsVolumeResponse() : base()
		{
			
		}

		public ListDmsVolumeResponse(IList<DmsVolume> res) : this()
		{
			Result = res;
		}

	}
}
