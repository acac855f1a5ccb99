namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>The node of the eCTD4 tree a client expands, as JSON: its template node, metadata path and CDIS path.</summary>
    public class Ectd4ExpandModel
    {
        public string TemplateNodeId { get; set; }
        public string MetaDataList { get; set; }
        public string CDISInfoPath { get; set; }
    }
}
