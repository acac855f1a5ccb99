/*
 * Drives the viewer's comment routes end to end through the hosted program, signed in as the base
 * class's test user. Helpers write fixtures straight into the database: a dossier granted to that
 * user through an ACL row, and optionally an in-progress eCTD application with sequences and a
 * leaf. Comments of other users are inserted directly, so they are never subject to the route's
 * own checks. Request bodies are built as JSON text, and responses are read with a
 * case-insensitive property lookup because they mix names such as result and CommentKey. Names go
 * through Unique so tests can share one database.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

namespace Backend.Tests.Viewer
{
    /// <summary>
    /// The viewer's review comments on a dossier through the program's host, signed in as a user of
    /// the test's own who may open the dossier.
    /// </summary>
    public class CommentViewerRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        private const string Key = "comment-viewer-route-tests-signing-key-of-sixty-four-characters0";
        private const string Route = "/api/viewer/CommentViewer";

        public CommentViewerRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        /// <summary>
        /// The test user's key as a number, parsed from _sid of the base class; it goes into ACL
        /// and group rows and is compared with the user IDs that routes return.
        /// </summary>
        private long User => long.Parse(_sid);

        /// <summary>
        /// An eCTD dossier of the archive; granted (read) to the test's user unless told otherwise.
        /// </summary>
        private long Dossier(bool granted = true)
        {
            // RETURNING makes Sql hand back the new dossier key as an object, which is cast to
            // long.
            long dossier = (long)Sql("INSERT INTO vwr_archivedossier (dossiername, dossiertype) VALUES (@name, 'eCTD') RETURNING dossierkey", ("name", Unique("comment-dossier-")));
            if (granted)
            {
                // This ACL row is what lets the user open the dossier; the refused-dossier test
                // leaves it out and gets 400 and 204 answers instead.
                Sql("INSERT INTO velvovo_aclentry (userkey, objectkey, objecttype, privilege) VALUES (@user, @dossier, 114, 2)", ("user", User), ("dossier", dossier));
            }
            return dossier;
        }

        /// <summary>
        /// Puts the dossier in progress: the dossier of an eCTDXPress connection with an API address; its
        /// documents are leaf-1 of each given sequence of the application named as the dossier.
        /// </summary>
        private void InProgress(long dossier, params int[] sequences)
        {
            // One statement inserts the connection in a CTE and links the dossier to it, so no key
            // has to be read back in between.
            Sql("WITH c AS (INSERT INTO vwr_ectd_connection (connectionname, apiaddressurl) VALUES (@name, 'http://127.0.0.1:9/') RETURNING ectdconnectionkey) " +
                "UPDATE vwr_archivedossier SET ectdconnectionkey = (SELECT ectdconnectionkey FROM c) WHERE dossierkey = @dossier", ("name", Unique("connection-")), ("dossier", dossier));
            // The application takes the dossier's name, unnest makes one submission per given
            // sequence, and each submission gets leaf-1 with the id the comment bodies use; for
            // example, sequences 0 and 1 give two submissions and two leaf rows.
            Sql("WITH a AS (INSERT INTO ectd_application (applicationname) SELECT dossiername FROM vwr_archivedossier WHERE dossierkey = @dossier RETURNING applicationkey), " +
                "s AS (INSERT INTO ectd_submission (applicationkey, sequencenumber) SELECT applicationkey, unnest(@sequences) FROM a RETURNING submissionkey) " +
                "INSERT INTO ectd_leafnode (submissionkey, leafid, xlinkhref) SELECT submissionkey, 'leaf-1', 'm1/leaf-1.pdf' FROM s", ("dossier", dossier), ("sequences", sequences));
        }

        private static JToken Get(JToken token, string name)
        {
            // First throws when the property is missing, so an absent field fails the test with an
            // exception rather than yielding null.
            return token.Children<JProperty>().First(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Value;
        }

        /// <summary>
        /// ParentKey 0 makes a top-level comment, while a comment key makes a reply. UserId and
        /// mail only matter in the mail test, and Status lets a test pick one of its own statuses.
        /// </summary>
        private static string Comment(long dossier, string subject, long parent = 0, long status = 1, long accessType = 1, long userId = 0, bool mail = false)
        {
            return new JObject
            {
                ["DossierKey"] = dossier, ["DossierType"] = "eCTD", ["LeafId"] = "leaf-1", ["SequenceNumber"] = "0000", ["SectionPath"] = "m1/1.0",
                ["Subject"] = subject, ["Note"] = "note of " + subject, ["Status"] = status, ["Type"] = 1, ["AccessType"] = accessType,
                ["UserId"] = userId, ["ParentKey"] = parent, ["IsSendEmail"] = mail
            }.ToString();
        }

        private async Task<JArray> Tree(long dossier, bool showClosed = true, HttpStatusCode expected = HttpStatusCode.OK)
        {
            // bool.ToString gives True or False, so ToLower is needed to produce valid JSON
            // literals.
            var body = await Send(HttpMethod.Post, Route + "/refresh-tree-by-appId",
                "{\"DossierKey\":" + dossier + ",\"DossierType\":\"eCTD\",\"isCmttCurrentApp\":true,\"isShowClosedCmt\":" + showClosed.ToString().ToLower() + "}", expected);
            // When a refusal is expected, the body is not parsed and null is returned for the
            // caller to assert on.
            return expected == HttpStatusCode.OK ? JArray.Parse(body) : null;
        }

        [Fact]
        public async Task ACommentSavedWithAReplyIsListedWithItsHistoryAndIsDeletedAndRestoredByItsAuthor()
        {
            long dossier = Dossier();

            var saved = JObject.Parse(await Send(HttpMethod.Post, Route, Comment(dossier, "first")));
            // A result of 0 marks success, and the new key comes back inside the comment object.
            Assert.Equal(0, Get(saved, "result").Value<int>());
            long key = Get(Get(saved, "comment"), "CommentKey").Value<long>();
            await Send(HttpMethod.Post, Route, Comment(dossier, "answer", parent: key));

            var tree = await Tree(dossier);
            // The reply is no root of its own: the tree nests it under the Children of its parent.
            var root = Assert.Single(tree);
            Assert.Equal("first", Get(root, "Subject").Value<string>());
            Assert.Equal("answer", Get(Assert.Single(Get(root, "Children")), "Subject").Value<string>());

            var history = JArray.Parse(await Send(HttpMethod.Post, Route + "/get-history", "{\"DossierKey\":" + dossier + ",\"HistoryObjectId\":" + key + ",\"HistoryType\":\"Comment\"}"));
            // One history row shows the save wrote a single audit entry; Contains allows the
            // numeric suffix that the in-progress test shows.
            Assert.Contains("AuditTrail.Comment.Added", Get(Assert.Single(history), "Action").Value<string>());

            Assert.Equal(0, Get(JObject.Parse(await Send(HttpMethod.Delete, Route + "/" + dossier + "/" + key)), "result").Value<int>());
            // Deleting the root hides its reply as well, so the tree becomes empty.
            Assert.Empty(await Tree(dossier));
            var deleted = JArray.Parse(await Send(HttpMethod.Post, Route + "/deleted-comments", "{\"DossierKey\":" + dossier + "}"));
            // Only the root is listed as deleted, and it is marked restorable for its author.
            Assert.True(Get(Assert.Single(deleted), "IsRestoreable").Value<bool>());

            Assert.Equal(0, Get(JObject.Parse(await Send(HttpMethod.Post, Route + "/restore-comment", "{\"DossierKey\":" + dossier + ",\"CommentId\":" + key + "}")), "result").Value<int>());
            // Restoring the root brings its reply back under it.
            Assert.Single(Get(Assert.Single(await Tree(dossier)), "Children"));
        }

        [Fact]
        public async Task ACommentOnAnInProgressDossierIsAddedReadBackAndChanged()
        {
            long dossier = Dossier();
            // Sequence 0 creates the submission that holds leaf-1, which the comment bodies
            // address as sequence 0000.
            InProgress(dossier, 0);

            var added = JObject.Parse(await Send(HttpMethod.Post, Route, Comment(dossier, "in progress")));
            Assert.Equal(0, Get(added, "result").Value<int>());
            long key = Get(Get(added, "comment"), "CommentKey").Value<long>();
            Assert.Equal("in progress", Get(Assert.Single(await Tree(dossier)), "Subject").Value<string>());
            Assert.Equal("in progress", Get(JObject.Parse(await Send(HttpMethod.Post, Route + "/get-comment-info", "{\"DossierKey\":" + dossier + ",\"CommentId\":" + key + "}")), "Subject").Value<string>());
            // The shared tail of request bodies names the document: leaf-1 of sequence 0000.
            string document = ",\"LeafInfo\":\"leaf-1\",\"SequenceNumber\":\"0000\"}";
            Assert.Equal("in progress", Get(Assert.Single(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-list-comment-user", "{\"DossierKey\":" + dossier + document))), "Subject").Value<string>());
            // Comments here is the count of comments on that document.
            Assert.Equal(1, Get(JObject.Parse(await Send(HttpMethod.Post, Route + "/get-leaf-info", "{\"DossierKey\":" + dossier + document)), "Comments").Value<int>());

            var change = JObject.Parse(Comment(dossier, "in progress"));
            // IsModify together with the existing CommentKey turns the save into an update of that
            // comment rather than a new one.
            change["IsModify"] = true;
            change["CommentKey"] = key;
            change["Note"] = "changed note";
            var changed = JObject.Parse(await Send(HttpMethod.Post, Route, change.ToString()));
            Assert.Equal(0, Get(changed, "result").Value<int>());
            Assert.Equal("changed note", Get(Get(changed, "comment"), "Note").Value<string>());
            Assert.Equal("changed note", Get(Assert.Single(await Tree(dossier)), "Note").Value<string>());
        }

        [Fact]
        public async Task TheHistoryOfAnInProgressCommentListsItsOwnEntriesAndNoneOfTheArchivedCommentOfItsNumber()
        {
            long dossier = Dossier();
            InProgress(dossier, 0);
            var comment = JObject.Parse(Comment(dossier, "own history"));
            // The first save supplies the key; IsModify and a new Status then make one change, so
            // the history should hold exactly one Added and one Modified entry.
            comment["CommentKey"] = Get(Get(JObject.Parse(await Send(HttpMethod.Post, Route, comment.ToString())), "comment"), "CommentKey");
            comment["IsModify"] = true;
            comment["Status"] = 2;
            await Send(HttpMethod.Post, Route, comment.ToString());
            // An entry of the archived comment that has the same number.
            Sql("INSERT INTO vwr_commenthistory (commentkey, stringresourceid) VALUES (@key, 'AuditTrail.Comment.Deleted.2')", ("key", comment["CommentKey"].Value<long>()));

            var history = JArray.Parse(await Send(HttpMethod.Post, Route + "/get-history", "{\"DossierKey\":" + dossier + ",\"HistoryObjectId\":" + comment["CommentKey"] + ",\"HistoryType\":\"Comment\"}"));
            // The directly inserted Deleted entry shares the comment's number but must not appear
            // in this comment's history.
            Assert.Equal(new[] { "AuditTrail.Comment.Added.2", "AuditTrail.Comment.Modified.4" }, history.Select(h => Get(h, "Action").Value<string>()));
            // NUL characters are stripped before searching, as the dialog test explains.
            Assert.DoesNotContain("Deleted", (await Send(HttpMethod.Get, Route + "/export-history/" + dossier + "/Comment/c/" + comment["CommentKey"])).Replace("\0", ""));
        }

        [Fact]
        public async Task AReviewTaskOnAnInProgressDossierShowsTheCommentsOfItsSequenceOnly()
        {
            long dossier = Dossier();
            // Sequences 0 and 1 give two submissions, so comments can sit on either one.
            InProgress(dossier, 0, 1);
            var other = JObject.Parse(Comment(dossier, "on 0001"));
            other["SequenceNumber"] = "0001";
            await Send(HttpMethod.Post, Route, other.ToString());
            await Send(HttpMethod.Post, Route, Comment(dossier, "on 0000"));

            // The task is on sequence 0000 and was created an hour ago, so only the comment on
            // 0000 is returned, not the one on 0001.
            string task = "{\"DossierKey\":" + dossier + ",\"isCmttCurrentApp\":true,\"isShowClosedCmt\":true,\"SequenceNumber\":\"0000\",\"TaskId\":1,\"StatusTask\":\"Open\",\"CreateDate\":\"" + DateTime.Now.AddHours(-1).ToString("s") + "\"}";
            Assert.Equal("on 0000", Get(Assert.Single(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-comment-by-task-id", task))), "Subject").Value<string>());
        }

        [Fact]
        public async Task TheCommentDialogsReadTheCommentItsDocumentItsTaskItsHistoryAndWhoItCanBeAssignedTo()
        {
            long dossier = Dossier();
            long key = Get(Get(JObject.Parse(await Send(HttpMethod.Post, Route, Comment(dossier, "dialog"))), "comment"), "CommentKey").Value<long>();
            string document = ",\"LeafInfo\":\"leaf-1\",\"SequenceNumber\":\"0000\"}";

            Assert.Equal("dialog", Get(JObject.Parse(await Send(HttpMethod.Post, Route + "/get-comment-info", "{\"DossierKey\":" + dossier + ",\"CommentId\":" + key + "}")), "Subject").Value<string>());
            Assert.Equal(1, Get(JObject.Parse(await Send(HttpMethod.Post, Route + "/get-leaf-info", "{\"DossierKey\":" + dossier + document)), "Comments").Value<int>());
            Assert.Single(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-list-comment-user", "{\"DossierKey\":" + dossier + document)));
            // get-users must include the signed-in user among those a comment can be assigned to.
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-users", "{\"DossierKey\":" + dossier + "}")), u => Get(u, "ID").Value<long>() == User);
            long group = (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (2, @name, 0, 0, 0, 0) RETURNING userkey", ("name", Unique("reviewers-")));
            // This objecttree row makes the user a member of the new group, which get-groups must
            // then list.
            Sql("INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype) VALUES (@group, 2, @user, 1)", ("group", group), ("user", User));
            Assert.Contains(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-groups", "{\"DossierKey\":" + dossier + "}")), g => Get(g, "ID").Value<long>() == group);

            // A task made after the comment shows none of it.
            string task = "{\"DossierKey\":" + dossier + ",\"isCmttCurrentApp\":true,\"isShowClosedCmt\":true,\"SequenceNumber\":\"0000\",\"TaskId\":1,\"StatusTask\":\"Open\",\"CreateDate\":\"";
            // A task created an hour before the comment lists it.
            Assert.Single(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-comment-by-task-id", task + DateTime.Now.AddHours(-1).ToString("s") + "\"}")));
            Assert.Empty(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-comment-by-task-id", task + DateTime.Now.AddHours(1).ToString("s") + "\"}")));

            string export = await Send(HttpMethod.Get, Route + "/export-history/" + dossier + "/Comment/dialog/" + key);
            // UTF-16 text read as UTF-8: each ASCII character comes with a NUL.
            Assert.Contains("<user>", export.Replace("\0", ""));
            // The exported history names the action by its resource id, as the history route does.
            Assert.Contains("AuditTrail.Comment.Added", export.Replace("\0", ""));
        }

        [Fact]
        public async Task TheTreeLeavesOutClosedCommentsAndOthersPrivateOnesUnlessAsked()
        {
            long dossier = Dossier();
            // The system [Closed] status is created only when missing, because tests share the
            // database; min picks one row if several exist.
            Sql("INSERT INTO velvovo_customstatus (statusname, statustype, issystem) SELECT '[Closed]', 'Comment Status', 1 WHERE NOT EXISTS (SELECT 1 FROM velvovo_customstatus WHERE statusname = '[Closed]' AND statustype = 'Comment Status')");
            long closed = (long)Sql("SELECT min(customstatuskey) FROM velvovo_customstatus WHERE statusname = '[Closed]' AND statustype = 'Comment Status'");
            // A second, non-system status stands for an open comment.
            long open = (long)Sql("INSERT INTO velvovo_customstatus (statusname, statustype, issystem) VALUES (@name, 'Comment Status', 0) RETURNING customstatuskey", ("name", Unique("Open ")));
            await Send(HttpMethod.Post, Route, Comment(dossier, "open", status: open));
            await Send(HttpMethod.Post, Route, Comment(dossier, "closed", status: closed));
            long other = long.Parse(Db.DbTestSettings.NewUser());
            // A private comment of another user, assigned to that same user, is inserted directly;
            // it must appear in neither tree.
            Sql("INSERT INTO vwr_ectd_comment (dossierkey, leafid, sequencenumber, subject, commentstatus, commenttype, userkey, assigneduserkey, parentkey, accesstype, isdeleted, creationdate) VALUES (@dossier, 'leaf-1', '0000', 'private of another', 1, 1, @other, @other, 0, 4, 0, now())",
                ("dossier", dossier), ("other", other));

            // The names are sorted before comparing because the tree's order is not part of the
            // check.
            Assert.Equal(new[] { "closed", "open" }, (await Tree(dossier)).Select(c => Get(c, "Subject").Value<string>()).OrderBy(s => s).ToArray());
            // With showClosed false, the comment with the [Closed] status is left out.
            Assert.Equal(new[] { "open" }, (await Tree(dossier, showClosed: false)).Select(c => Get(c, "Subject").Value<string>()).ToArray());
        }

        [Fact]
        public async Task ACommentAssignedToAGroupIsSeenByItsMembersOnly()
        {
            long dossier = Dossier();
            long group = (long)Sql("INSERT INTO velvovo_usergroup (type, username, status, isdeleted, issystem, usercategory) VALUES (2, @name, 0, 0, 0, 0) RETURNING userkey", ("name", Unique("reviewers-")));
            // A comment of another user whose assigneduserkey holds the group's key is inserted
            // directly.
            Sql("INSERT INTO vwr_ectd_comment (dossierkey, leafid, sequencenumber, subject, commentstatus, commenttype, userkey, assigneduserkey, parentkey, accesstype, isdeleted, creationdate) VALUES (@dossier, 'leaf-1', '0000', 'to the group', 1, 2, @other, @group, 0, 2, 0, now())",
                ("dossier", dossier), ("other", long.Parse(Db.DbTestSettings.NewUser())), ("group", group));
            // Before the user joins the group, the tree shows nothing.
            Assert.Empty(await Tree(dossier));

            // Once the user has joined, the comment shows up in the tree, in the document's list
            // and in its count.
            Sql("INSERT INTO velvovo_objecttree (parentkey, parenttype, childkey, childtype) VALUES (@group, 2, @user, 1)", ("group", group), ("user", User));
            string document = ",\"LeafInfo\":\"leaf-1\",\"SequenceNumber\":\"0000\"}";
            Assert.Equal("to the group", Get(Assert.Single(await Tree(dossier)), "Subject").Value<string>());
            Assert.Single(JArray.Parse(await Send(HttpMethod.Post, Route + "/get-list-comment-user", "{\"DossierKey\":" + dossier + document)));
            Assert.Equal(1, Get(JObject.Parse(await Send(HttpMethod.Post, Route + "/get-leaf-info", "{\"DossierKey\":" + dossier + document)), "Comments").Value<int>());
        }

        [Fact]
        public async Task AMailOfACommentAssignedToAUserIsNotSentWithoutAnSmtpServerButTheCommentIsSaved()
        {
            long dossier = Dossier();
            long assignee = long.Parse(Db.DbTestSettings.NewUser());
            // The assignee gets a mail address so that a mail is attempted; the test host has no
            // SMTP server configured.
            Sql("UPDATE velvovo_usergroup SET email = 'reviewer@localhost' WHERE userkey = @user", ("user", assignee));

            var saved = JObject.Parse(await Send(HttpMethod.Post, Route, Comment(dossier, "to review", accessType: 3, userId: assignee, mail: true)));

            // Result 1 with the configuration message means the mail failed, while the query below
            // confirms the comment and its assignee were still stored.
            Assert.Equal(1, Get(saved, "result").Value<int>());
            Assert.Equal("CommentBusiness.SendEmailError.Config", Get(saved, "message").Value<string>());
            Assert.Equal(assignee, (long)Sql("SELECT assigneduserkey FROM vwr_ectd_comment WHERE dossierkey = @dossier", ("dossier", dossier)));

            long key = Get(Get(saved, "comment"), "CommentKey").Value<long>();
            var resent = JObject.Parse(await Send(HttpMethod.Post, Route + "/reSendEmail", "{\"DossierKey\":" + dossier + ",\"CommentKey\":" + key + "}"));
            // Resending reports result 2 with the same configuration message.
            Assert.Equal(2, Get(resent, "result").Value<int>());
            Assert.Equal("CommentBusiness.SendEmailError.Config", Get(resent, "message").Value<string>());

            // The notice goes to the assignee, not to the author.
            var notice = JObject.Parse(await Send(HttpMethod.Post, Route + "/getNotify", "{\"AccessType\":3,\"AssignedUserKey\":" + assignee + ",\"Subject\":\"to review\"}"));
            // For an assigned comment, receivers holds only the assignee.
            Assert.Equal(new[] { assignee }, Get(notice, "receivers").Values<long>().ToArray());
        }

        #region Error paths
        [Fact]
        public async Task ADossierTheUserMayNotOpenShowsNoCommentsAndTakesNone()
        {
            long dossier = Dossier(granted: false);

            // For a dossier without a grant, the tree route answers 400 and the save answers 204;
            // the count confirms that no row was written.
            Assert.Null(await Tree(dossier, expected: HttpStatusCode.BadRequest));
            await Send(HttpMethod.Post, Route, Comment(dossier, "refused"), HttpStatusCode.NoContent);
            Assert.Equal(0L, (long)Sql("SELECT count(*) FROM vwr_ectd_comment WHERE dossierkey = @dossier", ("dossier", dossier)));
        }

        [Fact]
        public async Task ACommentWithoutSubjectOrOfAnotherUserOrAHistoryOfNoKnownTypeIsRefused()
        {
            long dossier = Dossier();
            // A subject of only a blank is refused with 204.
            await Send(HttpMethod.Post, Route, Comment(dossier, " "), HttpStatusCode.NoContent);

            long other = long.Parse(Db.DbTestSettings.NewUser());
            // A public comment by another user is inserted directly, so only the delete route's
            // author check decides its fate.
            long key = (long)Sql("INSERT INTO vwr_ectd_comment (dossierkey, leafid, sequencenumber, subject, commentstatus, commenttype, userkey, assigneduserkey, parentkey, accesstype, isdeleted, creationdate) VALUES (@dossier, 'leaf-1', '0000', 'public of another', 1, 1, @other, 0, 0, 1, 0, now()) RETURNING commentkey",
                ("dossier", dossier), ("other", other));
            // Deleting someone else's comment returns result 2 and leaves it in the tree.
            Assert.Equal(2, Get(JObject.Parse(await Send(HttpMethod.Delete, Route + "/" + dossier + "/" + key)), "result").Value<int>());
            Assert.Equal("public of another", Get(Assert.Single(await Tree(dossier)), "Subject").Value<string>());

            // A HistoryType that is neither known type gives 400.
            await Send(HttpMethod.Post, Route + "/get-history", "{\"DossierKey\":" + dossier + ",\"HistoryObjectId\":" + key + ",\"HistoryType\":\"Nothing\"}", HttpStatusCode.BadRequest);
        }
        #endregion
    }
}
