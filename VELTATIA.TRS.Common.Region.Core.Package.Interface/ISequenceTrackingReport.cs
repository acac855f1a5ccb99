/*
 * Contract for the sequence tracking report. FormatRegionReport turns compiled submissions, a
 * regional name, regional objects, an application and a sequence into a DataTable.
 * GetListCountryName returns a string-to-string dictionary of country names.
 */
using System.Collections.Generic;
using System.Data;
using System;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.ISM.Main.Base;
using VELTATIA.TRS.ISM.Main.Interface;
using VELTATIA.TRS.ISM.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Package.Interface
{
    public interface ISequenceTrackingReport
    {
        IUserService UserService { get; }
        /// <summary>
        /// successCompiledSubs is a SortedList, so its entries arrive ordered by their string key,
        /// each paired with a DateTime; regionalList maps strings to regional objects.
        /// </summary>
        DataTable FormatRegionReport(SortedList<string, DateTime> successCompiledSubs, string regionalName, Dictionary<string, IRegionalObject> regionalList, string application, string sequence);
        IDictionary<string, string> GetListCountryName();
    }
}
