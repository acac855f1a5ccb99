/*
 * Returns DmsObjectInfo entries via the dmsObjectInfoDom alias, separate from the full DmsObject
 * list; the parameterless constructor leaves Result null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using dmsObjectInfoDom = VELTATIA.TRS.WCF.DMS.Domain.DmsObjectInfo;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsObjectInfoResponse : ResponseBase
	{
		public IList<dmsObjectInfoDom> Result { get; set; }

		public ListDmsObjectInfoResponse() : base()
		{
			
		}

		public ListDmsObjectInfoResponse(IList<dmsObjectInfoDom> res) : this()
		{
			Result = res;
		}
	}
}
