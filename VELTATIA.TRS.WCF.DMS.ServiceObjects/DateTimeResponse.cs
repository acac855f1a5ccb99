/*
 * Returns a single DateTime; without the value constructor Result stays at DateTime's default,
 * MinValue.
 */
using System;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DateTimeResponse : ResponseBase
	{
		public DateTime Result { get; set; }

		public DateTimeResponse() : base()
		{
			
		}

		public DateTimeResponse(DateTime res) : this()
		{
			Result = res;
		}
	}
}
