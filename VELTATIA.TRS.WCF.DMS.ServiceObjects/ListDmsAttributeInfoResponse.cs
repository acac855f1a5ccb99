/*
 * Returns a list of DmsAttributeInfo items, distinct from the DmsAttribute list response; Result
 * stays null unless assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsAttributeInfoResponse : ResponseBase
	{
		public IList<DmsAttributeInfo> Result { get; set; }

		public ListDmsAttributeInfoResponse() : base()
		{
			
		}

		public ListDmsAttributeInfoResponse(IList<DmsAttributeInfo> res) : this()
		{
			Result = res;
		}
	}
}
