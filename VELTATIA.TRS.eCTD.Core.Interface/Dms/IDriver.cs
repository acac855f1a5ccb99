/*
 * Declares a named driver that is opened from a context and a name. It holds volumes that can be
 * opened with configuration settings, fetched by name or added directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using IVolume = VELTATIA.TRS.eCTD.Core.Interface.Dms.IVolume;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface IDriver
    {
        IVolume OpenVolume(IConfigurationSettings settings, String name);
        IVolume GetVolume(String name);
        String Name { get; }
        void AddVolume(IVolume volume);
        IDriver Open(IContext context, string name);
    }
}
