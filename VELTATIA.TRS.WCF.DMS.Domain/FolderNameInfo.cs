/*
 * Folder name plus a flag telling whether child folders exist.
 */
namespace VELTATIA.TRS.WCF.DMS.Domain
{
    public class FolderNameInfo : DmsBase
    {
        public string Name { get; set; }
        public bool HasChildFolder { get; set; }
    }
}
