using VELTATIA.TRS.Common.ICH.Base.Logic;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IIchImportEctdLogic
    {
    }
}
