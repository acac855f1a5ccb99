/*
 * Shared archive contract that exposes a logger and merges DMS attribute sets into arrays; it is
 * disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.FirstDoc.Services.EctdConnectorService;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;

namespace VELTATIA.TRS.eCTD.Core.Interface.Archive
{
    public interface IBaseArchive : IDisposable
    {
        ILogger Logger { get; }
        /// <summary>
        /// Both overloads return one DmsAttributeInfo array; the first takes a non-generic
        /// IDictionary as its first set and the second takes two arrays. IBaseCompiler declares the
        /// same pair.
        /// </summary>
        DmsAttributeInfo[] AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2);
        DmsAttributeInfo[] AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2);
    }
}
