/*
 * Checks that an application's history row appears in the audit trail report. The test stores an
 * application under a unique name and a history row with action code 4711, then queries the report
 * for that code over the day before and after now. It finds the row by application name and reads
 * back the user, and since the history row stored no sequence, the Sequence column shows "N/A".
 */
using System;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// The audit trail report reads ectd_v_audittrail (db/postgresql/04_views.sql): an application's
    /// history row comes back under the application's name, filtered by action and date.
    /// </summary>
    public class AuditTrailViewTests
    {
        [Fact]
        public void ApplicationHistory_ShowsInTheAuditTrailReport()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            string name = "Audited " + Guid.NewGuid().ToString("N");

            long? applicationKey = container.Resolve<IDBApplicationService>().AddNew(new EctdApplication { ApplicationName = name, ApplicationNumber = 1, ApplicationType = "NDA", CreationDate = DateTime.Now });
            container.Resolve<IDBApplicationHistoryService>().AddNew(new EctdApplicationhistory { ApplicationKey = applicationKey.Value, ActionCode = 4711, UserName = "auditor", ActionDate = DateTime.Now });

            // The same action code as the history row, the "[ALL]" argument and a window from a
            // day before to a day after now keep the new row inside the result.
            DataTable report = container.Resolve<IDBEctdVAuditTrailService>().Query4DataTable(4711, "[ALL]", DateTime.Now.AddDays(-1), DateTime.Now.AddDays(1));

            // Single fails if the unique name matches no row or more than one.
            DataRow row = report.Rows.Cast<DataRow>().Single(r => (string)r["Application"] == name);
            Assert.Equal("auditor", row["Action By"]);
            Assert.Equal("N/A", row["Sequence"]);
        }
    }
}
