/*
 * Looks up a template by parent template node ID and creates an Elneren under a folder, alongside
 * default settings and an edit flag.
 */
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IElnerenFuncDtd
    {
        string DefaultSupportedValidValuesXml { get; set; }
        string DefaultInfoTypeAttributeName { get; set; }
        IEctdTemplate GetElnerenTemplate(string parentTemplateNodeId);
        IElneren CreateElneren(IFolderObject parent);
        bool CanEditElneren { get; }
    }
}
