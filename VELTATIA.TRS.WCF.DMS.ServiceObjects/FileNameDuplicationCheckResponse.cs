using System.Xml.Serialization;
using FileNameDuplicationCheck = VELTATIA.TRS.WCF.DMS.Domain.FileNameDuplicationCheck;

namespace VELTATIA.TRS.WCF.DMS.ServiceObjects
{
	/// <summary>
	/// Response to FileNameDuplicationCheck request.
	/// </summary>

	public class FileNameDuplicationCheckResponse : ResponseBase
	{
		/// <summary>
		/// Gets or sets the result.
		/// </summary>
		/// <value>
		/// The result.
		/// </value>
		public FileNameDuplicationCheck Result { get; set; }

		/// <summary>
		/// Result stays null until it is assigned.
		/// </summary>
		public FileNameDuplicationCheckResponse() : base()
		{
			
		}

		public FileNameDuplicationCheckResponse(FileNameDuplicationCheck res) : this()
		{
			Result = res;
		}
	}
}
