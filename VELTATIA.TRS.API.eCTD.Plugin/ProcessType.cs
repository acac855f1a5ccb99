/// <summary>
/// Enumeration for Type of Comment processed
/// </summary>
public enum ProcessType
{
    /// <summary>
    /// New Comment
    /// </summary>
    NewComment = 0,
    /// <summary>
    /// Reply Comment
    /// </summary>
    ReplyComment = 1,
    /// <summary>
    /// Edit Comment
    /// </summary>
    EditComment = 2
}
