/*
 * Returns the inherited boolean Result together with a list of log entries, which stays null
 * unless assigned.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using logEntryInterface = VELTATIA.TRS.Common.Logging.Interface.ILogEntry;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class CredentialListValidateResponse : BoolResponse
	{
		public IList<logEntryInterface> Logs { get; set; }

		public CredentialListValidateResponse() : base()
		{
			
		}
	}
}
