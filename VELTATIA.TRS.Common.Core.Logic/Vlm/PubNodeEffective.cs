namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// Publishing state of a publication node as the link manager shows it.
    /// </summary>
    public enum PubNodeEffective
    {
        UnPublished,
        Published_Effective,
        Publishing_Effective,
        Publishing_Complete,
        Modified_Effective,
        Published_NotEffective
    }
}
