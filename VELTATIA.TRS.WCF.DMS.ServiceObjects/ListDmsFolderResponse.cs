/*
 * Returns a list of DmsFolder objects; the value constructor assigns it after chaining to base
 * construction.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsFolderResponse : ResponseBase
	{
		public IList<Domain.DmsFolder> Result { get; set; }

		public ListDmsFolderResponse() : base()
		{
			
		}

		public ListDmsFolderResponse(IList<Domain.DmsFolder> res) : this()
		{
			Result = res;
		}

	}
}
