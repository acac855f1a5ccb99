namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Column names for comments; values must match the database columns exactly.
    /// </summary>
    public class CommentColumn
    {
    #region columms
    /// <summary>
	/// PK
	/// </summary>
	public const string CommentKey = "CommentKey";

	/// <summary>
	/// Reference to Leaf
	/// </summary>
	public const string LeafNodeKey = "LeafNodeKey";

	/// <summary>
	/// Save the SubjectLine of comment
	/// </summary>
	public const string Subject = "Subject";

	/// <summary>
	/// Actual Commentary
	/// </summary>
	public const string Note = "Note";

	/// <summary>
	/// Attached File
	/// </summary>
	public const string AttachedFile = "AttachedFile";

	/// <summary>
	/// Holds a CommentStatusType value, stored with its brackets.
	/// </summary>
	public const string CommentStatus = "CommentStatus";
	public const string CommentType = "CommentType";

	/// <summary>
	/// Last Action user
	/// </summary>
	public const string UserKey = "UserKey";
	/// <summary>
	/// A user key separate from UserKey, which holds the last user to act.
	/// </summary>
	public const string AssignedUserKey = "AssignedUserKey";

	/// <summary>
	/// Parent of this comment. 0 for parent comment
	/// </summary>
	public const string ParentKey = "ParentKey";

	/// <summary>
	/// Comment Submited Date
	/// </summary>
	public const string CreationDate = "CreationDate";

	/// <summary>
	/// Last Modified Date
	/// </summary>
	public const string UpdatedDate = "UpdatedDate";

	/// <summary>
	/// Holds a CommentAccessType code from 1 to 4.
	/// </summary>
	public const string AccessType = "AccessType";

	public const string SequenceNumber = "SequenceNumber";
	public const string IsDeleted = "IsDeleted";
	public const string SubmissionKey = "SubmissionKey";
    #endregion //columms
    }
}
