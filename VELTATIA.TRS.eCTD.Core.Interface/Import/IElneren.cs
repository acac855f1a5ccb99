namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    /// <summary>
    /// An ELNEREN leaf met while importing a backbone.
    /// </summary>
    public interface IElneren : ILeaf
    {
        string InnerTitle { get; }
    }
}
