/*
 * Import target filled by ComposeServerRegionDTDLocator; each Lazy entry creates its package only
 * when RegisterAllServerRegionDTD reads Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class ServerRegionDTDLocator
    {
        [ImportMany(typeof(IServerMefPackage))]
        public IEnumerable<Lazy<IServerMefPackage>> AllRegionDTDs;
    }
}
