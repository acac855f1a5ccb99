namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// One row of the folder view grid: a leaf or a sub folder of the opened folder. Tag holds the domain object only until the response is built.
    /// </summary>
    public class FolderViewGridModel
    {
        public long Id { get; set; }
        public string Title { get; set; }
        public string FullTitle { get; set; }
        public string Name { get; set; }
        public string Dms { get; set; }
        public string FullPath { get; set; }
        public string FolderPath { get; set; }
        public string XlinkHref { get; set; }
        public string BindVersion { get; set; }
        public string Operation { get; set; }
        public string LeafType { get; set; }
        public string LeafNodeStatus { get; set; }
        public string FolderNodeStatus { get; set; }
        public int FolderType { get; set; }
        public string FileTypeImage { get; set; }
        public bool IsLeaf { get; set; }
        public bool IsSectionLocked { get; set; }
        public bool IsSectionOwner { get; set; }
        public FolderViewGridModel Parent { get; set; }
        public object Tag { get; set; }
    }
}
