/*
 * Returns a list of DmsObject items; null and empty lists remain distinguishable because nothing
 * initializes Result.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsObjectResponse : ResponseBase
	{
		public IList<Domain.DmsObject> Result { get; set; }

		public ListDmsObjectResponse() : base()
		{
			
		}

		public ListDmsObjectResponse(IList<Domain.DmsObject> res) : this()
		{
			Result = res;
		}

	}
}
