/*
 * Base request carrying only a DmsCredential, unlike the message-contract requests.
 */
using VELTATIA.TRS.WCF.DMS.Domain;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class RequestBase
	{
		public DmsCredential DmsCredential { get; set; }

	}
}
