using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    public interface IElnerenFuncDtd
    {
        IEctdTemplate GetElnerenTemplate(string parentTemplateNodeId);
        IElneren CreateElneren(IFolderObject parent);
        bool CanEditElneren { get; }
    }
}
