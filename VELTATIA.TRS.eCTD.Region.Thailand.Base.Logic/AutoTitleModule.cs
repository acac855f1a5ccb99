namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represents the Region component to handle auto title
    /// </summary>
    public abstract class AutoTitleModule : Core.Base.Logic.AutoTitleModule
    {
        /// <summary>
        /// Thai auto-title module; adds nothing to the core base behaviour.
        /// </summary>
        protected AutoTitleModule()
        {
        }
    }
}
