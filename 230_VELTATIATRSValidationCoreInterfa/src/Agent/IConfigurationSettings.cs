using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Validation.Core.Interface.Agent
{
    /// <summary>
    /// Settings of a validation job: the eCTD settings plus the backbones being validated.
    /// </summary>
    public interface IConfigurationSettings : VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings
    {
        IIndexXmlDocument IndexXmlDocument { get; set; }
        IRegionalXmlDocument RegionalXmlDocument { get; set; }
        void ResetDmsWorkingSubmissionDirectory();
        void SetRegion(IServerRegionDtd region);
    }
}
