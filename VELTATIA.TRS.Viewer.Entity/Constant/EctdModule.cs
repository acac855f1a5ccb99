/*
 * Upper-case module labels M1 to M5, one string constant for each module number.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class EctdModule
    {
        public const string M1 = "M1";
        public const string M2 = "M2";
        public const string M3 = "M3";
        public const string M4 = "M4";
        public const string M5 = "M5";
    }
}
