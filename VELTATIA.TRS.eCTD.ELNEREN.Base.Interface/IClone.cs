/*
 * Disposable ELNEREN clone contract whose only member is the configuration settings, which callers
 * can read or assign.
 */
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Interface
{
    public interface IClone : System.IDisposable
    {
        IConfigurationSettings ConfigurationSettings { get; set; }
    }
}
