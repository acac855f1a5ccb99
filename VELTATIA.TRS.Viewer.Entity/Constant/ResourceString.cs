/*
 * Display labels and path prefixes. The doubled backslashes are C# escapes, so FileSystemPrefix
 * holds one trailing backslash and UNCPrefix holds two.
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ResourceString
    {
        //This constant string just for UI displaying
        public const string Ectd = "eCTD";
        public const string Ectd4 = "eCTD4";
        public const string EAEU= "EAEU";
        public const string NonEctd = "Non-eCTD";
        public const string TMF = "TMF";
        public const string NeeS = "NeeS";
        public const string FileSystemPrefix = "FileSys\\";

        public const string UNCPrefix = "\\\\";
        public const string DFCPrefix = "documentum";        
        public const string eStar = "eStar";
        public const string eCopy = "eCopy";
    }
}
