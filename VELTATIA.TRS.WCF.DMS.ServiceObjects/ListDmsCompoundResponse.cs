/*
 * Returns DmsCompound items through the dmsCompoundDom alias as a list; the parameterless
 * constructor leaves Result null for deserialization to fill.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using dmsCompoundDom = VELTATIA.TRS.WCF.DMS.Domain.DmsCompound;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsCompoundResponse : ResponseBase
	{
		public IList<dmsCompoundDom> Result { get; set; }

		public ListDmsCompoundResponse() : base()
		{
			
		}

		public ListDmsCompoundResponse(IList<dmsCompoundDom> res) : this()
		{
			Result = res;
		}
	}
}
