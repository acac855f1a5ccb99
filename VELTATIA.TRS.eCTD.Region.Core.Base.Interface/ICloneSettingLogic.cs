/*
 * Three region validity checks: by type and version strings, by an eCTD template, or by a source
 * template against a target template.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using ITemplate = VELTATIA.TRS.Common.Region.Core.Base.Interface.ITemplate;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface ICloneSettingLogic
    {
        bool IsValidRegion(string type, string version);
        bool IsValidRegionFromTemplate(IEctdTemplate template);
        bool IsValidRegionFromSourceTemplate(ITemplate sourceTemplate, ITemplate template);
    }
}
