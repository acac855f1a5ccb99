/*
 * Import target for MEF composition. Both fields collect every exported IValClientMefPackage: one
 * as plain lazy exports, the other with region and version metadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using VELTATIA.TRS.Validation.Region.Core.Interface;

namespace VELTATIA.TRS.Validation.Region.Core.Base
{
    public class RegionDTDLocator
    {
        [ImportMany(typeof(IValClientMefPackage))]
        public IEnumerable<Lazy<IValClientMefPackage>> AllRegionDTDs;

        [ImportMany(typeof(IValClientMefPackage))]
        public IEnumerable<Lazy<IValClientMefPackage, IRegionMefMetadata>> AllRegionDTDsMetadata;
    }
}
