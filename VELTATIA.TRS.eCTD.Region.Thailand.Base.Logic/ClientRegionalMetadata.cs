namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represent region client meta data
    /// </summary>
    public abstract class ClientRegionalMetadata : Core.Base.Logic.ClientRegionalMetadata
    {
        /// <summary>
        /// Thai client metadata; adds nothing to the core base behaviour.
        /// </summary>
        protected ClientRegionalMetadata()
        {
        }
    }
}
