/*
 * Holds integer constants 1 through 4 naming public, group, user and private comment kinds.
 */
namespace VELTATIA.TRS.API.Viewer.Plugin.Business.Outline
{
    public class CommentType
    {
        public const int PublicComment = 1;
        public const int GroupComment = 2;
        public const int UserComment = 3;
        public const int PrivateComment = 4;
    }
}
