/*
 * Checks how EctdApplication hides and shows nodes, in two ways. The first test goes through the
 * service container: it saves denials and an allow for a user on a fresh submission and reads them
 * back. The second test builds an ACL bitmap table by hand and passes it straight to
 * GetExtendedAccess, so it needs no database. Each row's bitmap is its node keys written as 8-byte
 * values one after another, which lets a test state each principal's denials and allows directly.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Backend.Tests.Db;
using Xunit;
using ObjectType = VELTATIA.TRS.DB.Interface.Tables.ObjectType;

namespace Backend.Tests.Plugins
{
    /// <summary>
    /// The eCTD explorer's extended access (nodes hidden from a user or group on a submission), kept in the ACL
    /// bitmap table by EctdApplication: what is saved is hidden, an allow shows a node again, and with combined
    /// privileges a node every group of the user hides is hidden too.
    /// </summary>
    public class EctdExtendedAccessTests
    {
        // A row of the ACL bitmap table: denied node keys as they are, allowed ones negated.
        private static DataRow Row(DataTable table, long principal, ObjectType type, params long[] keys)
        {
            // BitConverter writes each key as 8 bytes in machine byte order, and the arrays are
            // joined in argument order, so keys 5, 6 and 8 give a 24-byte blob. The values go in
            // as principal, object type as int, then bitmap, matching the columns the second test
            // adds.
            return table.Rows.Add(principal, (int)type, keys.SelectMany(BitConverter.GetBytes).ToArray());
        }

        [Fact]
        public void SavedDenials_AreHidden_AndAnAllowShowsTheNodeAgain()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            var random = new Random();
            var user = container.Resolve<VELTATIA.TRS.Common.Security.Base.TrsUser>();
            // Random keys in a high range keep this run's rows apart from other data; the finally
            // block deletes them by the same user and submission keys.
            user.ID = 880000 + random.Next(100000);
            var submission = new Submission { ID = 660000 + random.Next(100000) };
            var app = container.Resolve<EctdApplication>();
            var submissions = new SubmissionCollection();
            submissions.Add(submission);
            // The application is given a collection that holds the submission, so it has that
            // submission when the privileges are saved for it.
            app.Submissions = submissions;
            try
            {
                // Both calls here show the roles of the four string arrays: the second and fourth
                // deny leaves and folders, and the first re-allows a leaf. This call saves leaves
                // 11 and 12 and folder 21 as denials.
                Assert.True(app.SaveExtendedAccessPrivileges(user, app, submission, new string[0], new[] { "11", "12" }, new string[0], new[] { "21" }, null, null));
                (List<long> folders, List<long> leaves) = app.GetExtendedAccess(user.ID, false, 0);
                Assert.Equal(new long[] { 21 }, folders);
                // Leaves are sorted before the comparison because the order they come back in is
                // not what is being checked.
                Assert.Equal(new long[] { 11, 12 }, leaves.OrderBy(k => k));

                // Allowing leaf 12 on its own leaves the earlier denials in place, so only 12 is
                // shown again: folder 21 and leaf 11 stay hidden.
                Assert.True(app.SaveExtendedAccessPrivileges(user, app, submission, new[] { "12" }, new string[0], new string[0], new string[0], null, null));
                (folders, leaves) = app.GetExtendedAccess(user.ID, false, 0);
                Assert.Equal(new long[] { 21 }, folders);
                Assert.Equal(new long[] { 11 }, leaves);
            }
            finally
            {
                // This runs even when an assertion fails, and it removes the leaf rows and the
                // folder rows, since they are stored under separate object types.
                var service = container.Resolve<IDBAclBitmapServiceFactory>().CreateChannel();
                service.DeleteByUserAndSubmission(user.ID, submission.ID, (int)ObjectType.LeafNode);
                service.DeleteByUserAndSubmission(user.ID, submission.ID, (int)ObjectType.FolderNode);
            }
        }

        [Fact]
        public void GroupDenials_HideANodeOnlyWhenCombined_AndEveryGroupDeniesIt()
        {
            // These are the columns GetExtendedAccess reads from the table it is given; Row fills
            // them in this order.
            var table = new DataTable("tbExtendedAccess");
            table.Columns.Add("UserKey", typeof(long));
            table.Columns.Add("ObjectType", typeof(int));
            table.Columns.Add("BitmapData", typeof(byte[]));
            const long user = 7, group1 = 101, group2 = 102;
            // Group 101 denies leaves 5, 6 and 8, group 102 denies 5 and 8, the user allows 8
            // (stored negated), and the user denies folder 30.
            Row(table, group1, ObjectType.LeafNode, 5, 6, 8);
            Row(table, group2, ObjectType.LeafNode, 5, 8);
            Row(table, user, ObjectType.LeafNode, -8);
            Row(table, user, ObjectType.FolderNode, 30);
            var app = new EctdApplication();

            (List<long> folders, List<long> leaves) = app.GetExtendedAccess(user, true, 2, table);
            Assert.Equal(new long[] { 30 }, folders);
            Assert.Equal(new long[] { 5 }, leaves);

            (folders, leaves) = app.GetExtendedAccess(user, false, 2, table);
            Assert.Equal(new long[] { 30 }, folders);
            Assert.Empty(leaves);
        }
    }
}
