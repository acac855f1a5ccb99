/*
 * Returns a list of characters as Result; null until the value constructor or setter assigns one.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListCharResponse : ResponseBase
	{
		public IList<char> Result { get; set; }

		public ListCharResponse() : base()
		{
			
		}

		public ListCharResponse(IList<char> res) : this()
		{
			Result = res;
		}

	}
}
