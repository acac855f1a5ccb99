/*
 * Wraps a single boolean outcome in the shared response shape; several responses extend it.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class BoolResponse : ResponseBase
	{

		public bool Result { get; set; }

		public BoolResponse() : base()
		{
			
		}

		public BoolResponse(bool res) : this()
		{
			Result = res;
		}
	}
}
