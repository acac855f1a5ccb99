using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;
using VELTATIA.TRS.Common.Core.Logic.Helper;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    /// <summary>
    /// Base for ELNEREN function definitions; the two strings are injected by Unity from registrations
    /// named "SupportedValidValuesXml" and "InfoTypeAttributeName".
    /// </summary>
    public abstract class ElnerenFuncDtd : IElnerenFuncDtd
    {
        [global::Unity.Dependency("SupportedValidValuesXml")]
        public string DefaultSupportedValidValuesXml { get; set; }

        [global::Unity.Dependency("InfoTypeAttributeName")]
        public string DefaultInfoTypeAttributeName { get; set; }

        public abstract IEctdTemplate GetElnerenTemplate(string parentTemplateNodeId);
        public abstract IElneren CreateElneren(IFolderObject parent);
        public abstract bool CanEditElneren { get; }
    }
}
