/*
 * Returns an untyped object as Result, so callers must cast it to the expected type.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ObjectResponse : ResponseBase
	{
		public object Result { get; set; }

		public ObjectResponse() : base()
		{
			
		}

		public ObjectResponse(object res) : this()
		{
			Result = res;
		}

	}
}
