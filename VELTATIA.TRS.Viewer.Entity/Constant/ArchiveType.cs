/*
 * String names for kinds of archive repository. Dossier.IsEnableDownload compares against
 * FileSystem and AmazonS3 with ==, so stored values must match exactly, including the space in
 * "File System".
 */
namespace VELTATIA.TRS.Viewer.Entity.Constant
{
    public class ArchiveType
    {
        public const string FirstDoc = "FirstDoc";
        public const string FileSystem = "File System";
        public const string SharePoint2010 = "SharePoint2010";
        public const string SharePoint2013 = "SharePoint2013";
        public const string Documentum = "Documentum";
        public const string TortenexVault = "TortenexVault";
        public const string AmazonS3 = "AmazonS3";
        public const string Cara = "Cara";
    }
}
