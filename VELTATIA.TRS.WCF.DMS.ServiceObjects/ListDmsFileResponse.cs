/*
 * Returns a list of DmsFile objects; an unassigned Result is null rather than an empty list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsFileResponse : ResponseBase
	{
		public IList<Domain.DmsFile> Result { get; set; }

		public ListDmsFileResponse() : base()
		{
			
		}

		public ListDmsFileResponse(IList<Domain.DmsFile> res) : this()
		{
			Result = res;
		}

	}
}
