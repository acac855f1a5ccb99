/*
 * Checks the comment list one user gets from the comment repository on the live database. Two
 * fixtures write rows: Add stores a comment with an author, an access type and an optional
 * assignee and returns its key, and Subjects reads back only the subjects of one user's list. Each
 * test derives its user keys from the clock and puts a run-specific tag or key in every subject.
 * Rows left by earlier runs and other tests therefore never match an assertion.
 */
using System;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// The comment list a user gets: public comments, his own and those assigned to him, not the
    /// private ones of others; a deleted comment leaves the list until it is taken back.
    /// </summary>
    public class CommentVisibilityTests
    {
        /// <summary>
        /// One repository is resolved for the whole class from the container that DbTestSettings
        /// builds, and every test shares it.
        /// </summary>
        private static readonly IDBCommentRepository Repository = DbTestSettings.ServiceContainer().Resolve<IDBCommentRepository>();

        private static long Add(string subject, long author, long accessType, long? assigned = null)
        {
            // AddNew returns a nullable key, and .Value throws if the repository returns no key,
            // so a failed insert stops the test here.
            return Repository.AddNew(new EctdComment { Subject = subject, UserKey = author, AccessType = accessType, AssignedUserKey = assigned }).Value;
        }

        private static string[] Subjects(long user, bool deleted = false)
        {
            // The two true flags are passed unchanged in every call, and only the deleted flag
            // varies. The subjects come from the "subject" column of the first table in the
            // returned set.
            return Repository.GetComments(user, true, true, deleted).Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["subject"]).ToArray();
        }

        [Fact]
        public void AUserSeesPublicOwnAndAssignedCommentsButNotOthersPrivateOnes()
        {
            // other is reader + 1, so the two authors differ, and neither is likely to own rows
            // from an earlier run.
            long reader = DateTime.Now.Ticks, other = reader + 1;
            string tag = reader.ToString();
            Add("public " + tag, other, 1);
            Add("private " + tag, other, 4);
            Add("assigned " + tag, other, 3, reader);
            Add("own private " + tag, reader, 4);

            // The tag suffix filters out comments that other tests and runs left visible to the
            // same reader.
            string[] seen = Subjects(reader).Where(s => s.EndsWith(tag)).ToArray();

            // The list order is not part of the rule, so both sides are sorted: "assigned", "own
            // private", "public". The other author's "private" row must be missing.
            Assert.Equal(new[] { "assigned " + tag, "own private " + tag, "public " + tag }, seen.OrderBy(s => s).ToArray());
        }

        [Fact]
        public void ADeletedCommentLeavesTheListUntilItIsTakenBack()
        {
            // The + 7 keeps this reader key apart from the one the other test takes if both read
            // the same tick.
            long reader = DateTime.Now.Ticks + 7;
            string subject = "deleted " + reader;
            long key = Add(subject, reader, 4);

            Repository.Delete(key);
            Assert.DoesNotContain(subject, Subjects(reader));
            Assert.Contains(subject, Subjects(reader, deleted: true));

            Repository.UnDeleteComment(key);
            Assert.Contains(subject, Subjects(reader));
        }
    }
}
