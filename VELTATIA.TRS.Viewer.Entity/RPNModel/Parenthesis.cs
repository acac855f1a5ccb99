/*
 * The two parentheses as one-character strings, not chars.
 */
namespace VELTATIA.TRS.Viewer.Entity.RPNModel
{
    public static class Parenthesis
    {
        public const string OPEN_PARENTHESIS = "(";
        public const string CLOSE_PARENTHESIS = ")";
    }
}
