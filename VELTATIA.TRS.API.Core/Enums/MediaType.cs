/*
 * Media kinds with explicit values; Unknown is zero and the default.
 */
using System.Runtime.InteropServices.JavaScript;
using System.Text.Json.Serialization;

namespace VELTATIA.TRS.API.Core.Enums
{
	public enum MediaType
	{
		Unknown = 0,

		Video = 1,

		Audio = 2,

		Stream = 3
	}
}
