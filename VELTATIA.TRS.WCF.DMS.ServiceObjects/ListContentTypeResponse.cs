/*
 * Returns the domain ContentType items as a list; the reference given to the constructor is
 * stored, not copied.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListContentTypeResponse : ResponseBase
	{
		public IList<ContentType> Result { get; set; }

		public ListContentTypeResponse() : base()
		{
			
		}

		public ListContentTypeResponse(IList<ContentType> res) : this()
		{
			Result = res;
		}
	}
}
