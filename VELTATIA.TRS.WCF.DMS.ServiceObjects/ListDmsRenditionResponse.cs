/*
 * Returns a list of DmsRendition objects within the ResponseBase shape; the constructor stores the
 * given list reference directly.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsRenditionResponse : ResponseBase
	{
		public IList<Domain.DmsRendition> Result { get; set; }

		public ListDmsRenditionResponse() : base()
		{
			
		}

		public ListDmsRenditionResponse(IList<Domain.DmsRendition> res) : this()
		{
			Result = res;
		}

	}
}
