using VELTATIA.TRS.Common.ICH.Package.Interface;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace VELTATIA.TRS.Common.ICH.Package.Logic
{
    /// <summary>
    /// This class defines "IchDTDs". MEF will attach the import values.
    /// </summary>
    public class IchDTDLocator
    {
        /// <summary>
        /// Note that all retireved components will be from the composition container that was last composed. 
        /// This allows you to change the contents of the container at runtime without having to explicitly track the componenst in your app.
        /// </summary>
        [ImportMany(typeof(IClientMefPackage))]
        public IEnumerable<Lazy<IClientMefPackage>> AllIchDTDs;
    }
}
