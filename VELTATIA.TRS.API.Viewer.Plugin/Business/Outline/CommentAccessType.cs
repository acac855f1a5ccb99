namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
    /// <summary>
    /// Who sees a viewer comment (its stored AccessType), numbered as <see cref="CommentType"/>:
    /// everyone, the members of the assigned group, the assigned user, or only the assigned user
    /// and the comment's author.
    /// </summary>
    public enum CommentAccessType : long
    {
        Public = CommentType.PublicComment,
        Group = CommentType.GroupComment,
        AssignedUser = CommentType.UserComment,
        AssignerCreator = CommentType.PrivateComment
    }
}
