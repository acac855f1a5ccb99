/*
 * Returns a list of full DmsDocument objects, named via the Domain namespace; the constructor
 * stores the list reference as given.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsDocumentResponse : ResponseBase
	{
		public IList<Domain.DmsDocument> Result { get; set; }

		public ListDmsDocumentResponse() : base()
		{
			
		}

		public ListDmsDocumentResponse(IList<Domain.DmsDocument> res) : this()
		{
			Result = res;
		}
	}
}
