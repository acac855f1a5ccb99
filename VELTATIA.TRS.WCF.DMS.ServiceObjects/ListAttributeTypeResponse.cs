/*
 * Returns a list of AttributeType items through the attributeDefDom alias; an empty list and a
 * null Result are distinct states for callers.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using attributeDefDom = VELTATIA.TRS.WCF.DMS.Domain.AttributeType;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListAttributeTypeResponse : ResponseBase
	{
		public IList<attributeDefDom> Result { get; set; }

		public ListAttributeTypeResponse() : base()
		{
			
		}

		public ListAttributeTypeResponse(IList<attributeDefDom> res) : this()
		{
			Result = res;
		}
	}
}
