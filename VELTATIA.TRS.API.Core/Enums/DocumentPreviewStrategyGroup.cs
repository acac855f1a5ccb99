/*
 * Lists the ways a document can be prepared for preview; Unknown is zero.
 */
using System.Runtime.InteropServices.JavaScript;
using System.Text.Json.Serialization;

namespace VELTATIA.TRS.API.Core.Enums
{
	public enum DocumentPreviewStrategyGroup
	{
		Unknown,

		ToPdf,

		ToXod,

		Native,

		NoConversion,

		Download,
	}
}
