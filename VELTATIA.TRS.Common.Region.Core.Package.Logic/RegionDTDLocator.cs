/*
 * Serves as the import target for client region packages. Composition fills both sequences from
 * the same contract, one bare and one exposing IRegionMefMetadata, so metadata can be read without
 * creating a package.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition;
using log4net;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Validation.Region.Core.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Logic
{
    public class RegionDTDLocator
    {
        [ImportMany(typeof(IClientMefPackage))]
        public IEnumerable<Lazy<IClientMefPackage>> AllRegionDTDs;
        
        [ImportMany(typeof(IClientMefPackage))]
        public IEnumerable<Lazy<IClientMefPackage,IRegionMefMetadata>> AllRegionDTDsMetadata;
    }
}
