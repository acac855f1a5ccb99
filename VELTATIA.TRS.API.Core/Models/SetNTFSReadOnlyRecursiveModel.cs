namespace VELTATIA.TRS.API.Core.Models
{
    /// <summary>
    /// The submission folder to make read-only: base destination, application name, sequence number.
    /// </summary>
    public class SetNTFSReadOnlyRecursiveModel
    {
        public string BaseDestination { get; set; }
        public string ApplicationName { get; set; }
        public int SequenceNumber { get; set; }
    }
}
