namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// One file of an upload: its name in the destination folder and the client's id for it.
    /// </summary>
    public class ValidateUploadFileModel
    {
        public string Name { get; set; }

        public string Uid { get; set; }
    }
}
