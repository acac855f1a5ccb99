/*
 * Marks an application used by import, adding to the application base contract a flag that tells
 * whether the application is newly created rather than one that already existed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    public interface IImportApplication : VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase, IDisposable
    {
        Boolean IsNewlyCreated { get; }
    }
}
