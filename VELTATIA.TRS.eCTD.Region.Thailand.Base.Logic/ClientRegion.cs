namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represents root object which is contained all instance of Region component on client
    /// </summary>
    public abstract class ClientRegion : Core.Base.Logic.ClientRegion
    {
        /// <summary>
        /// The region is identified by the "th" code from BaseRegion.
        /// </summary>
        public override string Name => BaseRegion.Name;
        protected ClientRegion()
        {
        }
    }
}
