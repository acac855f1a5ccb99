using VELTATIA.TRS.API.Core.Models;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// The study leaf a lifecycle ELNEREN was created as, or the message that stopped it.
    /// </summary>
    public class CreateLifeCycleElnerenResultModel
    {
        public long LifeCycleELNERENLeafKey { get; set; }
        public ErrorMessage Message { get; set; }
    }
}
