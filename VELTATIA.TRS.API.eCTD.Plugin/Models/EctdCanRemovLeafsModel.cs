namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Nodes a client wants to remove from a submission (keys separated by ; or #), to be checked first.
    /// </summary>
    public class EctdCanRemovLeafsModel
    {
        public long ApplicationKey { get; set; }
        public long SubmissionKey { get; set; }
        public string SelectedNodes { get; set; }
        public bool CheckConcurrent { get; set; }
        public bool ReturnError { get; set; }
    }
}
