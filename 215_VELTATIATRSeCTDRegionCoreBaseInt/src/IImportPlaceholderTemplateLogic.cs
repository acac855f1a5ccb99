using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    public interface IImportPlaceholderTemplateLogic
    {
        bool IsPiDocCountryFolder(IFolderObject folder, string country, string language, string doctype, string templateNodeId);
        bool IsSupportCheckPiDocCountryFolder(IFolderObject folder);
    }
}
