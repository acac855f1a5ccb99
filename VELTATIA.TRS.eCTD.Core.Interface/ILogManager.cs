/*
 * Declares a log manager that hands out an ITrsLogger for a given Type and exposes the
 * ResourceManager named LogResourceManager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Resources;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Job.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    public interface ILogManager
    {
        ITrsLogger GetLogger(Type type);
        ResourceManager LogResourceManager { get; }
    }
}
