namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    /// <summary>
    /// This enumerator is used to indicate what type of pdf error message to write.  It has these values:
    /// 
    /// CtdNode - This is used when publishing to CTD format.  It indicates errors in the decoding of an ICtdNode.
    /// CtdVolume - Indicates a volume-level error when publishing CTD.
    /// HybridNode - Indicates an error when publishing document in HYBRID (sic) format       
    /// Unhandled - Any other type (e.g. NDA).
    /// 
    /// </summary>
    public enum PdfErrorMessageType
    {
        /// <summary>
        /// Picks the message wording used by ProcessCOMException.
        /// </summary>
        CtdNode,
        CtdVolume,
        HybridNode,
        Unhandled,
        PageCountMessage,
        Save,
        NodePublishing,
        LinkHandling,
        General,
        VolumeLinking
    };
}
