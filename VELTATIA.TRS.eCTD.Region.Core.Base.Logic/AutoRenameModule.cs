namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Declare AutoRenameModule from eCTD BL.
    /// </summary>
    public class AutoRenameModule : eCTD.Framework.Logic.AutoRenameModule
    {
        /// <summary>
        /// Only re-exposes the framework auto-rename module under the region namespace.
        /// </summary>
        public AutoRenameModule()
            : base()
        {
        }
    }
}
