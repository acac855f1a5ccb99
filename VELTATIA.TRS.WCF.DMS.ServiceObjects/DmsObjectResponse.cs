/*
 * Returns a single DmsObject as Result; the value constructor just assigns it after base
 * construction.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsObjectResponse : ResponseBase
	{
		public Domain.DmsObject Result { get; set; }

		public DmsObjectResponse() : base()
		{
			
		}

		public DmsObjectResponse(Domain.DmsObject res) : this()
		{
			Result = res;
		}
	}
}
