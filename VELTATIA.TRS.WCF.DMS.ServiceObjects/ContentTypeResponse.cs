/*
 * Carries one domain ContentType as Result; the value constructor chains through the parameterless
 * one before assigning it.
 */
using System.Xml.Serialization;

using ContentTypeDom = VELTATIA.TRS.WCF.DMS.Domain.ContentType;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ContentTypeResponse : ResponseBase
	{
		public ContentTypeDom Result { get; set; }

		public ContentTypeResponse() : base()
		{
			
		}

		public ContentTypeResponse(ContentTypeDom res) : this()
		{
			Result = res;
		}
	}
}
