/*
 * Returns a list of DmsVersion items; the alias names the same domain type the namespace using
 * already brings in.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using DmsVersion = VELTATIA.TRS.WCF.DMS.Domain.DmsVersion;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsVersionResponse : ResponseBase
	{
		public IList<DmsVersion> Result { get; set; }

		public ListDmsVersionResponse() : base()
		{
			
		}

		public ListDmsVersionResponse(IList<DmsVersion> res) : this()
		{
			Result = res;
		}
	}
}
