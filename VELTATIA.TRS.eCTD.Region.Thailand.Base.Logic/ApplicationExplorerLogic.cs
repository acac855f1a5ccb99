/*
 * Declares the Thailand-region Application Explorer logic as an abstract subclass of the shared
 * core version with no added members. Its protected constructor lets only derived types create it.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Represent the logic component for Application Explorer
    /// </summary>
    public abstract class ApplicationExplorerLogic : Core.Base.Logic.ApplicationExplorerLogic
    {
        protected ApplicationExplorerLogic()
        {
        }
    }
}
