/*
 * Returns a plain list of strings; NativeDocTypesResponse has the same shape under a separate type
 * name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListStringResponse : ResponseBase
	{
		public IList<string> Result { get; set; }

		public ListStringResponse() : base()
		{
			
		}

		public ListStringResponse(IList<string> res) : this()
		{
			Result = res;
		}
	}
}
