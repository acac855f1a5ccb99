/*
 * Contract that the driver assembly loaded by OfficeAppLoader implements to fill a Unity container
 * and report its Office version.
 */
using VELTATIA.TRS.Common.Office.Interface.Excel;
using VELTATIA.TRS.Common.Office.Interface.Word;
using Unity;

namespace VELTATIA.TRS.Common.Office.Interface
{
    public interface IRegisterType
    {
        void Register(IUnityContainer container);

        OfficeType GetOfficeVersion();
    }
}
