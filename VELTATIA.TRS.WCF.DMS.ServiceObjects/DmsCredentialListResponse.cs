/*
 * Returns a list of DMS credentials; the list reference is stored as given, so the caller's own
 * list is the one serialized.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using dmsCredential = VELTATIA.TRS.WCF.DMS.Domain.DmsCredential;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class DmsCredentialListResponse : ResponseBase
	{
		public IList<dmsCredential> Result { get; set; }

		public DmsCredentialListResponse() : base()
		{
			
		}

		public DmsCredentialListResponse(IList<dmsCredential> res) : this()
		{
			Result = res;
		}
	}
}
