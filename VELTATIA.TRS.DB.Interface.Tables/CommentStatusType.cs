/*
 * Comment status values as literal strings, including the square brackets.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class CommentStatusType
    {
        public const string Open = "[Open]";
        public const string Closed = "[Closed]";
    }
}
