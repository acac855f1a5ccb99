/*
 * Integer codes for four comment visibility levels, from public (1) to private (4).
 */
namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
	/// <summary>
	/// Summary description for CommentAccessType.
	/// </summary>
	public class CommentAccessType
	{
		public const int PublicComment=1;
		public const int GroupComment=2;
		public const int UserComment=3;
		public const int PrivateComment=4;

		public CommentAccessType()
		{
		}
	}
}
