/*
 * Returns one integer; without the value constructor Result defaults to zero.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class IntResponse : ResponseBase
	{
		public int Result { get; set; }

		public IntResponse() : base()
		{
			
		}

		public IntResponse(int res) : this()
		{
			Result = res;
		}

	}
}
