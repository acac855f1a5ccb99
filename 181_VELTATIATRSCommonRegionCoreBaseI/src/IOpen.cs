using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IOpen
    {
    }
}
