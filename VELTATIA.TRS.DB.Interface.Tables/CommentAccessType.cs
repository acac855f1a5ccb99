/*
 * Gives comment access levels as integer codes 1 through 4, not as strings.
 */
namespace VELTATIA.TRS.DB.Interface.Tables
{
    public class CommentAccessType
    {
        public const int PublicComment = 1;
        public const int GroupComment = 2;
        public const int UserComment = 3;
        public const int PrivateComment = 4;
    }
}
