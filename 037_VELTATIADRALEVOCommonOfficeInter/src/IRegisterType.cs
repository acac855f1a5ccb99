using VELTATIA.DRALEVO.Common.Office.Interface.Excel;
using VELTATIA.DRALEVO.Common.Office.Interface.Word;
using Unity;

namespace VELTATIA.DRALEVO.Common.Office.Interface
{
    /// <summary>
    /// Driver assemblies implement this interface; OfficeAppLoader calls Register and then reads
    /// GetOfficeVersion.
    /// </summary>
    public interface IRegisterType
    {
        void Register(IUnityContainer container);

        OfficeType GetOfficeVersion();
    }
}
