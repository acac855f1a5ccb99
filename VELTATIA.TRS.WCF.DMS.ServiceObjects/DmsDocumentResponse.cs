/*
 * Wraps one domain DmsDocument as Result, referenced through the Domain namespace rather than a
 * using directive.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsDocumentResponse : ResponseBase
	{
		public Domain.DmsDocument Result { get; set; }

		public DmsDocumentResponse() : base()
		{
			
		}

		public DmsDocumentResponse(Domain.DmsDocument res) : this()
		{
			Result = res;
		}
	}
}
