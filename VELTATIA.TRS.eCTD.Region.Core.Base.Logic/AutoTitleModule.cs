namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Declare AutoTitleModule from eCTD BL.
    /// </summary>
    public class AutoTitleModule : eCTD.Framework.Logic.AutoTitleModule
    {
        /// <summary>
        /// Only re-exposes the framework auto-title module under the region namespace.
        /// </summary>
        public AutoTitleModule()
            : base()
        {
        }
    }
}
