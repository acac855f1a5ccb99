/*
 * Returns a list of DmsFolderInfo entries, kept separate from the full DmsFolder list response;
 * Result starts null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsFolderInfoResponse : ResponseBase
	{
		public IList<DmsFolderInfo> Result { get; set; }

		public ListDmsFolderInfoResponse() : base()
		{
			
		}

		public ListDmsFolderInfoResponse(IList<DmsFolderInfo> res) : this()
		{
			Result = res;
		}
	}
}
