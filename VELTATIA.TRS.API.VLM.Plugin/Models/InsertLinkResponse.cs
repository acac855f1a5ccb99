namespace VELTATIA.TRS.API.VLM.Plugin.Models
{
    /// <summary>
    /// The keys of a link stored by insertLinkInfoIntoDB and of its source and destination documents.
    /// </summary>
    public class InsertLinkResponse
    {
        public long HyperlinkKey { get; set; }
        public long SrcDocKey { get; set; }
        public long DstDocKey { get; set; }
    }
}
