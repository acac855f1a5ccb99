/*
 * The import target for server packages, filled by ComposeServerElnerenDTDLocator; each package is
 * constructed only when its Lazy Value is read.
 */
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    public class ServerElnerenDTDLocator
    {
        [ImportMany(typeof(IServerMefPackage))]
        public IEnumerable<Lazy<IServerMefPackage>> AllElnerenDTDs;
    }
}
