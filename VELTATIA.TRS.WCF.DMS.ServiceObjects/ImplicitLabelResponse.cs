/*
 * Returns one ImplicitLabel through the labelDom alias; the list counterpart uses the same alias
 * name for a different type, Label.
 */
using System.Xml.Serialization;
using labelDom = VELTATIA.TRS.WCF.DMS.Domain.ImplicitLabel;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ImplicitLabelResponse : ResponseBase
	{
		public labelDom Result { get; set; }

		public ImplicitLabelResponse() : base()
		{
			
		}

		public ImplicitLabelResponse(labelDom res) : this()
		{
			Result = res;
		}
	}
}
