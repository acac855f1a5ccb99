/*
 * Returns a list of Label items; here labelDom aliases Label, whereas ImplicitLabelResponse uses
 * the same alias for ImplicitLabel.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using labelDom = VELTATIA.TRS.WCF.DMS.Domain.Label;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListLabelResponse : ResponseBase
	{
		public IList<labelDom> Result { get; set; }

		public ListLabelResponse() : base()
		{
			
		}

		public ListLabelResponse(IList<labelDom> res) : this()
		{
			Result = res;
		}
	}
}
