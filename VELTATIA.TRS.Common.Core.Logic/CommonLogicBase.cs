namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Base of the common logic a region adds to its metadata setup (the publisher's
    /// ClientRegionalMetadata.CommonLogicNew).
    /// </summary>
    public abstract class CommonLogicBase
    {
    }
}
