using System.CodeDom;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ISchemaInfo
    {
        string Type { get; }
        string Version { get; }
    }
}
