/*
 * Returns a list of DmsDocumentInfo items, separate from the full DmsDocument list; Result is null
 * until assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsDocumentInfoResponse : ResponseBase
	{
		public IList<DmsDocumentInfo> Result { get; set; }

		public ListDmsDocumentInfoResponse() : base()
		{
			
		}

		public ListDmsDocumentInfoResponse(IList<DmsDocumentInfo> res) : this()
		{
			Result = res;
		}
	}
}
