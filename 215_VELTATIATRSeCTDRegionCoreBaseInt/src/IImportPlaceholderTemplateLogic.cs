using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agent;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using Unity.Resolution;
using VELTATIA.TRS.Common.Configuration.Interface.BusinessLogic;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IImportPlaceholderTemplateLogic
    {
        bool IsPiDocCountryFolder(IFolderObject folder, string country, string language, string doctype, string templateNodeId);
        bool IsSupportCheckPiDocCountryFolder(IFolderObject folder);
    }
}
