/*
 * Product names and integer product keys matched by member name. ProductKey has one extra entry,
 * ECTD4 = 8, with no counterpart in ProductName.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ProductName
    {
        public const string GLOBAL = "Global";
        public const string ISM = "ISM";
        public const string VIEWER = "Viewer";
        public const string VLM = "VLM";
    }

    public class ProductKey
    {
        public const int GLOBAL = 5;
        public const int ISM = 4;
        public const int VIEWER = 6;
        public const int VLM = 3;
        public const int ECTD4 = 8;
    }
}
