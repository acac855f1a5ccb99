/*
 * Returns one DmsVersion as Result; the reference passed to the constructor is stored without
 * copying.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsVersionResponse : ResponseBase
	{
		public Domain.DmsVersion Result { get; set; }

		public DmsVersionResponse() : base()
		{
			
		}

		public DmsVersionResponse(Domain.DmsVersion res) : this()
		{
			Result = res;
		}
	}
}
