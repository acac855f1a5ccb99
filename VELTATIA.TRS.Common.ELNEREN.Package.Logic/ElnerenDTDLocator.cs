/*
 * The import target filled by ComposeElnerenDTDLocator; each client package is created only when
 * RegisterAllElnerenDTD reads its Lazy Value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Package.Logic
{
    public class ElnerenDTDLocator
    {
        [ImportMany(typeof(IClientMefPackage))]
        public IEnumerable<Lazy<IClientMefPackage>> AllElnerenDTDs;
    }
}
