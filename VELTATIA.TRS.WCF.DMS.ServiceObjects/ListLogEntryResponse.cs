/*
 * Returns DmsLogEntry items, the concrete domain type, unlike the credential validation responses
 * that list log entries by interface.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using dmsLogEntry = VELTATIA.TRS.WCF.DMS.Domain.DmsLogEntry;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListLogEntryResponse : ResponseBase
	{
		public IList<dmsLogEntry> Result { get; set; }

		public ListLogEntryResponse() : base()
		{
			
		}

		public ListLogEntryResponse(IList<dmsLogEntry> res) : this()
		{
			Result = res;
		}
	}
}
