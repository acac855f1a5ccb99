/*
 * Module name constants M1 to M5, kept as strings for direct comparison.
 */
namespace VELTATIA.TRS.Viewer.Ectd.Entity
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
