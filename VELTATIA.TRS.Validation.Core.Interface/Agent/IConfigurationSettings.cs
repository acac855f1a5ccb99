using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Validation.Core.Interface.Agent
{
    /// <summary>
    /// Settings of a validation job: the import settings of the submission being validated, whose
    /// region is set once the backbone names it.
    /// </summary>
    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.Import.IConfigurationSettings
    {
        void SetRegion(IServerRegionDtd region);
    }
}
