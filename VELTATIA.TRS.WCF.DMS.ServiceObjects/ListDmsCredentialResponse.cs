/*
 * Same shape as DmsCredentialListResponse: a list of domain credentials in Result, stored by
 * reference from the constructor argument.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using VELTATIA.TRS.WCF.DMS.Domain;
using dmsCredential = VELTATIA.TRS.WCF.DMS.Domain.DmsCredential;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class ListDmsCredentialResponse : ResponseBase
	{
		public IList<dmsCredential> Result { get; set; }

		public ListDmsCredentialResponse() : base()
		{
			
		}

		public ListDmsCredentialResponse(IList<dmsCredential> res) : this()
		{
			Result = res;
		}
	}
}
