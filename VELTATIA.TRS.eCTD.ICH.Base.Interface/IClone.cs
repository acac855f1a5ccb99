/*
 * Disposable ICH clone contract. The caller can set its ICH type string, its configuration
 * settings, and a Hashtable of reference invalids.
 */
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using System;
using System.Collections;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    public interface IClone : System.IDisposable
    {
        string TypeICH { get; set; }
        IConfigurationSettings ConfigurationSettings { get; set; }
        Hashtable ReferenceInvalids { get; set; }
    }
}
