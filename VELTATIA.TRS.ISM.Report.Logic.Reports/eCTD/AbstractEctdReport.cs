/*
 * Serves as the base for eCTD reports, giving them access to an eCTD application service and to
 * lists built from it. The service comes from the ReportUtility.CreateEctdApplication factory on
 * first use and is then kept. Derived reports use the helpers below to fill criteria pickers:
 * application names, submission lists (delegated to ReportUtility) and a cached key-to-name map of
 * applications granted to the logged-in user. Unity property injection supplies TrsApplication and
 * the service-helper factory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Base;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.ISM.Report.Logic.Reports.eCTD
{
    public abstract class AbstractEctdReport : AbstractReportItem
    {
        /// <summary>
        /// Filled on the first read of EctdApplication. It stays null for as long as
        /// ReportUtility.CreateEctdApplication is unset, and after that it is created at most once
        /// per report instance.
        /// </summary>
        private IEctdApplication _ectdApplication;

        [global::Unity.Dependency]
        public ITrsApplication TrsApplication { get; set; }

        [global::Unity.Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        protected IEctdApplication EctdApplication
        {
            get
            {
                if (_ectdApplication == null && ReportUtility.CreateEctdApplication != null)
                {
                    _ectdApplication = ReportUtility.CreateEctdApplication();
                }
                return _ectdApplication;
            }
        }

        /// <summary>
        /// Takes the names of the applications the eCTD service returns and hands them to
        /// ReportUtility.StringList along with the false flag and the prefix entry, which is
        /// "[ALL]" unless the caller gives another.
        /// </summary>
        protected IEnumerable<string> GetApplicationList(string prefix = "[ALL]")
        {
            return ReportUtility.StringList(false, prefix, EctdApplication.GetApplications().OfType<IEctdApplication>().Select(x => x.Name));
        }

        protected IEnumerable<string> GetSubmissionList(string appName, string prefix = "[ALL]")
        {
            return ReportUtility.GetSubmissionList(appName, prefix);
        }

        protected IEnumerable<string> GetSubmissionNotDeleteList(string appName, string prefix = "[ALL]")
        {
            return ReportUtility.GetSubmissionNotDeleteList(appName, prefix);
        }

        private IDictionary<long, string> _grantedAppplications;

        /// <summary>
        /// Built on the first read from the first table of the granted-application data set for the
        /// current login user, then cached for the object's lifetime. If a key repeats, the last
        /// row's name wins.
        /// </summary>
        protected IDictionary<long, string> GrantedAppplications
        {
            get
            {
                if (_grantedAppplications == null)
                {
                    DataSet ds = EctdApplication.GetGrantedApplicationDataSet(ServiceHelper.LoginService.User, true, false);
                    _grantedAppplications = new Dictionary<long, string>();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                        _grantedAppplications[Convert.ToInt64(dr["applicationkey"])] = Convert.ToString(dr["applicationname"]);
                }
                return _grantedAppplications;
            }
        }

        protected bool IsAllApplications { get; set; } = false;
    }
}
