/*
 * Pairs the inherited boolean Result with a list of log entries; Logs is left null until a caller
 * assigns it.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using logEntryInterface = VELTATIA.TRS.Common.Logging.Interface.ILogEntry;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class CredentialListAddWithValidateResponse : BoolResponse
	{
		public IList<logEntryInterface> Logs { get; set; }

		public CredentialListAddWithValidateResponse() : base()
		{
			
		}
	}
}
