/*
 * Returns a list of strings as Result, the same shape as ListStringResponse under its own type
 * name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class NativeDocTypesResponse : ResponseBase
	{

		public IList<string> Result { get; set; }

		public NativeDocTypesResponse() : base()
		{
			
		}

		public NativeDocTypesResponse(IList<string> res) : this()
		{
			Result = res;
		}
	}
}
