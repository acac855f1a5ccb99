/*
 * Returns one DmsFolder as Result; null is allowed and is what the parameterless constructor
 * leaves.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsFolderResponse : ResponseBase
	{
		public Domain.DmsFolder Result { get; set; }

		public DmsFolderResponse() : base()
		{
			
		}

		public DmsFolderResponse(Domain.DmsFolder res) : this()
		{
			Result = res;
		}
	}
}
