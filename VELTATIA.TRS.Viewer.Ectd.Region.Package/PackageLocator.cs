/*
 * Serves as the MEF import target: composition fills MefPackages with lazily created
 * IClientMefPackage exports found in the scanned plugin DLLs.
 */
using VELTATIA.TRS.Common.Package.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Primitives;

namespace VELTATIA.TRS.Viewer.Ectd.Region.Package
{
    public class PackageLocator
    {
        [ImportMany(typeof(IClientMefPackage))]
        public IEnumerable<Lazy<IClientMefPackage>> MefPackages;
    }
}
