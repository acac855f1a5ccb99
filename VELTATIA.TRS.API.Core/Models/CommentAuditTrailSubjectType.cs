/*
 * Subject kinds numbered 1 to 7; the default zero matches no member.
 */
namespace VELTATIA.TRS.API.Core.Models
{
	public enum CommentAuditTrailSubjectType
	{
		Application = 1,
		Submission = 2,
		FolderNode = 3,
		LeafNode = 4,
		Comment = 5,
		User = 6,
		Group = 7,

	}
}
