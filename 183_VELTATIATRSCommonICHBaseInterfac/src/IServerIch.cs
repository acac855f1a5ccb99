using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.ICH.Base.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using log4net;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    public interface IServerIch
    {
        IMetadataVariable MetadataVariable { get; }
        ITemplateNodeId TemplateNodeId { get; }
    }
}
