using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public abstract partial class Open : IOpen, IDisposable
    {
    }
}
