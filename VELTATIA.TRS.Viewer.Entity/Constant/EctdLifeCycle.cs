/*
 * Lower-case lifecycle operation names. Any comparison against them with == is case-sensitive.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class EctdLifeCycle
    {
        public const string NEW = "new";
        public const string APPEND = "append";
        public const string REPLACE = "replace";
        public const string DELETE = "delete";
    }
}
