namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Asks for the metadata folders of a leaf's output location to be created in its submission's copy folder.
    /// </summary>
    public class CreateMetadataFolderRequestModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public long LeafKey { get; set; }
        public string CopyFolder { get; set; }
    }
}
