/*
 * Declares a rendition with a single read-only member, the LocalPath string.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

namespace VELTATIA.TRS.eCTD.Core.Interface.Dms
{
    public interface IRendition
    {
        string LocalPath { get; }
    }
}
