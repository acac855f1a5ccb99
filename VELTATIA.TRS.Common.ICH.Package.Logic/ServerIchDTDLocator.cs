/*
 * Holds the IServerMefPackage exports that MEF supplies as lazy entries when
 * ComposeServerIchDTDLocator composes it.
 */
using VELTATIA.TRS.Common.ICH.Package.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    public class ServerIchDTDLocator
    {
        [ImportMany(typeof(IServerMefPackage))]
        public IEnumerable<Lazy<IServerMefPackage>> AllIchDTDs;
    }
}
