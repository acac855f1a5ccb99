/*
 * Error codes 1 to 5 as constants, compiled into callers, so changes need callers rebuilt.
 */
namespace VELTATIA.TRS.API.Core.Models
{
	public static class DmsErrorCodes
	{
		public const int Unauthenticated = 1;
		public const int VolumeNotFound = 2;
		public const int Unauthorized = 3;
		public const int FolderNotFound = 4;
		public const int FileNotFound = 5;
	}
}
