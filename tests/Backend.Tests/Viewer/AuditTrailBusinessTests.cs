/*
 * Checks the audit trail business logic through an in-memory implementation of its database
 * interface that only records the last paging condition and entity it receives. Each test builds a
 * fresh recorder, calls one business method and then inspects what reached the database layer.
 */
using VELTATIA.TRS.Viewer.AuditTrail.DataAccess.Interface;
using VELTATIA.TRS.Viewer.AuditTrail.Entity;
using VELTATIA.TRS.Viewer.AuditTrail.Logic;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The audit trail export reads every record the filters select; the report page reads one page.
    /// </summary>
    public class AuditTrailBusinessTests
    {
        private class DbAccess : IAuditTrailDBAccess
        {
            public AuditTrailReportPagingCondition Asked { get; private set; }
            public AuditTrailEntity Added { get; private set; }

            public long Add(AuditTrailEntity auditTrail)
            {
                Added = auditTrail;
                // A fixed key lets the test check that the business method returns the database's
                // key unchanged.
                return 12;
            }

            public AuditTrailReport GetAuditTrailRecordByPaging(AuditTrailReportPagingCondition condition)
            {
                Asked = condition;
                return new AuditTrailReport();
            }
        }

        [Fact]
        public void AllRecordsAreReadWithoutPaging()
        {
            var db = new DbAccess();
            // The export is asked for page 3 of 20 records, yet it must reach the database as a
            // request for every record.
            new AuditTrailBusiness(db).GetAllAuditTrailRecord(new AuditTrailReportPagingCondition { PageSize = 20, PageIndex = 3, UserName = "anna" });

            // A page size of 0 is what the business method passes to read all records, and the
            // user name filter must survive that rewrite.
            Assert.Equal(0, db.Asked.PageSize);
            Assert.Equal("anna", db.Asked.UserName);
        }

        [Fact]
        public void AnEntryWithoutTimeIsStampedAndItsKeyReturned()
        {
            var db = new DbAccess();
            var key = new AuditTrailBusiness(db).Add(new AuditTrailEntity { UserName = "anna" });

            Assert.Equal(12, key);
            // The entity was sent without a time, so a non-null time shows the business method
            // stamped it before adding it.
            Assert.NotNull(db.Added.AuditDateTime);
        }
    }
}
