using VELTATIA.TRS.Common.PDF.Interface.Enums;

namespace VELTATIA.TRS.Common.PDF.Interface
{
    public interface IActionTypeConverter
    {
    }
}
