/*
 * Returns one DmsFile as Result inside the shared ResponseBase shape, not as a message contract.
 */
using System.Xml.Serialization;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsFileResponse : ResponseBase
	{
		public Domain.DmsFile Result { get; set; }

		public DmsFileResponse() : base()
		{
			
		}

		public DmsFileResponse(Domain.DmsFile res) : this()
		{
			Result = res;
		}
	}
}
