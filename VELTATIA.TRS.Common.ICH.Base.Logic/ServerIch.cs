using System;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    public abstract class ServerIch : IServerIch
    {
        public virtual IMetadataVariable MetadataVariable
        {
            // Each read builds a new instance; derived servers may override either property.
            get { return new MetadataVariable(); }
        }

        public virtual ITemplateNodeId TemplateNodeId
        {
            get { return new TemplateNodeId(); }
        } 
        /// <summary>
        /// Unity sets this factory by property injection when it resolves the server.
        /// </summary>
        [Dependency]
        public Func<IOpen> Open { get; set; }
    }
}
