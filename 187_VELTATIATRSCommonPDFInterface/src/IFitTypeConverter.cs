using System.Runtime.InteropServices;
using System;
using VELTATIA.TRS.Common.PDF.Interface.Enums;
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.Common.PDF.Interface
{
    public interface IFitTypeConverter
    {
    }
}
