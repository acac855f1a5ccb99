/*
 * Returns a list of domain DocumentType items through the documentTypeDom alias, the same alias
 * the single DocumentTypeResponse uses; Result starts null.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using documentTypeDom = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDocumentTypeResponse : ResponseBase
	{
		public IList<documentTypeDom> Result { get; set; }

		public ListDocumentTypeResponse() : base()
		{
			
		}

		public ListDocumentTypeResponse(IList<documentTypeDom> res) : this()
		{
			Result = res;
		}
	}
}
