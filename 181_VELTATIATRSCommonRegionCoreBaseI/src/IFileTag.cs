using System.Collections.Specialized;
using System.Xml;
using System;
using Unity;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IFileTag
    {
        string InfoType { get; }
    }
}
