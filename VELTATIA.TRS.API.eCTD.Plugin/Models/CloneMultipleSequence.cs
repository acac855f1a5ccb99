namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// One source sequence and the sequence it is cloned to, in a clone of several sequences.
    /// </summary>
    public class CloneMultipleSequence
    {
        public int SourceSequenceNumber { get; set; }
        public int DestinationSequenceNumber { get; set; }
    }
}
