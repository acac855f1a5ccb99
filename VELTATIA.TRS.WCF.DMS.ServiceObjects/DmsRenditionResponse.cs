/*
 * Returns one rendition via an alias for the domain type; unlike the message-contract replies, it
 * uses the ResponseBase shape.
 */
using System.Xml.Serialization;
using dmsRenditionDom = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsRenditionResponse : ResponseBase
	{

		public dmsRenditionDom Result { get; set; }

		public DmsRenditionResponse() : base()
		{
			
		}

		public DmsRenditionResponse(dmsRenditionDom res) : this()
		{
			Result = res;
		}
	}
}
