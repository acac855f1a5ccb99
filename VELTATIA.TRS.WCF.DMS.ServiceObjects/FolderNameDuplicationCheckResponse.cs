/*
 * Wraps a domain FolderNameDuplicationCheck as Result; the value constructor chains to the
 * parameterless one before storing it.
 */
using System.Xml.Serialization;
using FolderNameDuplicationCheck = VELTATIA.TRS.WCF.DMS.Domain.FolderNameDuplicationCheck;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	public class FolderNameDuplicationCheckResponse : ResponseBase
	{
		public FolderNameDuplicationCheck Result { get; set; }

		public FolderNameDuplicationCheckResponse() : base()
		{
			
		}

		public FolderNameDuplicationCheckResponse(FolderNameDuplicationCheck res) : this()
		{
			Result = res;
		}
	}
}
