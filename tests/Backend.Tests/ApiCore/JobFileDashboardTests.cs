/*
 * Tests the job, widget and dashboard endpoints through an in-process host of the program, and the
 * job-queue repository directly against PostgreSQL. The constructor builds one host for the class
 * with a fixed signing key. StoredUserToken inserts a user, caches its session and signs a bearer
 * token that Send attaches to a request. InsertJob and JobColumn write and read velvovo_jobqueue
 * rows outside the API, so each test can set up its rows and then check what a call changed. Names
 * carry a random suffix, so assertions filter out rows left by other tests.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Backend.Tests.Db;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Npgsql;
using Unity;
using VELTATIA.TRS.API.Viewer.Plugin;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.ApiCore
{
    /// <summary>
    /// API core's job, widget and dashboard controllers through the program's own host (a live
    /// session token of a stored user), and the rules of the DB job-queue service on PostgreSQL.
    /// </summary>
    public class JobFileDashboardTests : IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// The host receives this string as Tokens:Key, and StoredUserToken signs with it, so the
        /// host accepts the tokens the tests write.
        /// </summary>
        private const string Key = "job-file-dashboard-tests-signing-key-of-sixty-four-characters-00";

        /// <summary>
        /// Static, so every instance of the class shares the same lock and cached host.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Set only by the first constructor call; later instances reuse it, so the host with the
        /// overridden settings is built once.
        /// </summary>
        private static WebApplicationFactory<Program> _shared;

        private readonly WebApplicationFactory<Program> _factory;

        /// <summary>
        /// One host for the whole class (the fixture disposes it), not one a test.
        /// </summary>
        public JobFileDashboardTests(WebApplicationFactory<Program> factory)
        {
            // Guards the check-and-assign below, so concurrent constructions do not build two
            // hosts.
            lock (Gate)
            {
                // `??=` assigns only while `_shared` is null. The derived factory overrides two
                // configuration keys before the host starts.
                _factory = _shared ??= factory.WithWebHostBuilder(builder => builder
                    .UseSetting("Tokens:Key", Key)
                    .UseSetting("Cryptography:DBAlgorithm", "AES"));
            }
        }

        #region Helpers

        /// <summary>
        /// Prefix plus the first 12 hex digits of a fresh GUID; for example "list" becomes a
        /// 16-character name like "list3f2a9c0b7d1e".
        /// </summary>
        private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 12);

        /// <summary>
        /// Reads the connection string from the host's own configuration, so the direct SQL and the
        /// API use the same database. The caller must dispose the open connection.
        /// </summary>
        private NpgsqlConnection Open()
        {
            var configuration = (IConfiguration)_factory.Services.GetService(typeof(IConfiguration));
            // Falls back to the test default when the host configuration has no TRS50 connection
            // string.
            var connection = new NpgsqlConnection(configuration["ConnectionStrings:TRS50"] ?? DbTestSettings.DefaultConnectionString);
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Stores a user row and its mapping through the database functions, then writes a cache
        /// entry under the user name. It returns a token whose SessionId and nameid are that name,
        /// and whose sid is the new user key.
        /// </summary>
        private string StoredUserToken(string name)
        {
            long userKey;
            using (var connection = Open())
            using (var user = new NpgsqlCommand("SELECT spvelvovousergroupinsert(1, @name, null, 0, null, 0, null, null, null, null, 1::smallint)", connection))
            {
                user.Parameters.AddWithValue("name", name);
                // The function's scalar result is read as the new user key; a null result would
                // make this cast throw.
                userKey = (long)user.ExecuteScalar();
                using var mapping = new NpgsqlCommand("SELECT spvelvovousermappinginsert(@key, 'File System', 'Submissions', @name, null)", connection);
                mapping.Parameters.AddWithValue("key", userKey);
                mapping.Parameters.AddWithValue("name", name);
                mapping.ExecuteScalar();
            }
            ((IDistributedCache)_factory.Services.GetService(typeof(IDistributedCache))).SetString(name, name);
            var credentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(Key)), SecurityAlgorithms.HmacSha512);
            var claims = new List<Claim> { new Claim("SessionId", name), new Claim("sid", userKey.ToString()), new Claim("nameid", name), new Claim("website", "local"), new Claim("typ", "1") };
            // No issuer or audience. The token is valid from now for five minutes and is signed
            // with HMAC-SHA512 over the UTF-8 bytes of Key.
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(null, null, claims, DateTime.UtcNow, DateTime.UtcNow.AddMinutes(5), credentials));
        }

        /// <summary>
        /// By default each request runs as a brand-new stored user, so that user has no jobs,
        /// settings or rights of its own. The widget and dashboard tests depend on this.
        /// </summary>
        private async Task<HttpResponseMessage> Send(HttpMethod method, string path, string json = null, bool withToken = true)
        {
            var request = new HttpRequestMessage(method, path);
            if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
            if (withToken) request.Headers.Add("Authorization", "Bearer " + StoredUserToken(Unique("jobdash")));
            // A fresh client per call, all served by the shared host.
            return await _factory.CreateClient().SendAsync(request);
        }

        /// <summary>
        /// A job row as the queue keeps it: created now, of the given type and status.
        /// </summary>
        private long InsertJob(string itemName, JobQueueType type = JobQueueType.Compile, JobQueueStatus status = JobQueueStatus.Wait)
        {
            // Writes the row directly with priority 2, the current local timestamp and zero error,
            // warning and information counts. It returns the key the database assigned.
            using (var connection = Open())
            using (var command = new NpgsqlCommand("INSERT INTO velvovo_jobqueue (jobtype, jobstatus, username, itemname, priority, creationdate, error, warning, information) VALUES (@type, @status, 'tester', @item, 2, LOCALTIMESTAMP, 0, 0, 0) RETURNING jobkey", connection))
            {
                command.Parameters.AddWithValue("type", (long)type);
                command.Parameters.AddWithValue("status", (long)status);
                command.Parameters.AddWithValue("item", itemName);
                return (long)command.ExecuteScalar();
            }
        }

        /// <summary>
        /// The column name is concatenated into the SQL, so callers pass only literal column names.
        /// ExecuteScalar returns null when no row has the key, and DBNull when the column is null.
        /// </summary>
        private object JobColumn(long jobKey, string column)
        {
            using (var connection = Open())
            using (var command = new NpgsqlCommand("SELECT " + column + " FROM velvovo_jobqueue WHERE jobkey = @key", connection))
            {
                command.Parameters.AddWithValue("key", jobKey);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Resolves the repository from the test settings' Unity container rather than from the web
        /// host's services.
        /// </summary>
        private static IDBJobQueueRepository Repository() => DbTestSettings.ServiceContainer().Resolve<IDBJobQueueRepository>();

        #endregion

        #region Jobs

        [Fact]
        public async Task JobListOfTheLastDaysHoldsANewJob()
        {
            string item = Unique("list");
            // Created at the current timestamp by InsertJob, so it is among the recent jobs the
            // endpoint lists.
            long key = InsertJob(item);

            var response = await Send(HttpMethod.Get, "/api/job/1");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Matches the camelCase JSON of the row; for key 1234 it looks for "jobKey":1234.
            Assert.Contains("\"jobKey\":" + key, await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task PriorityOfAJobIsSet()
        {
            long key = InsertJob(Unique("priority"));

            // The route's last segment 0 must end as JobQueuePriority.High in the row, replacing
            // the 2 that InsertJob wrote.
            var response = await Send(HttpMethod.Put, "/api/job/SetPriorityJobById/" + key + "/0");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal((long)JobQueuePriority.High, Convert.ToInt64(JobColumn(key, "priority")));
        }

        [Fact]
        public async Task DeletedJobLeavesTheQueue()
        {
            long key = InsertJob(Unique("delete"));

            var response = await Send(HttpMethod.Delete, "/api/job/DeleteJobById/" + key);
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // A null scalar means no row with that key remains.
            Assert.Null(JobColumn(key, "jobkey"));
        }

        [Fact]
        public async Task RequeuedJobWaitsAgainAsANewJob()
        {
            string item = Unique("requeue");
            long key = InsertJob(item, status: JobQueueStatus.Failed);

            // The failed row itself is left in place; the check is that a different row for the
            // same type and item now waits.
            var response = await Send(HttpMethod.Post, "/api/job/RequeueJobById/" + key + "/0");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // Looks the rows up by type and the unique item name, which finds both the old and the
            // requeued job.
            var jobs = Repository().GetJobsbyTypeandName((long)JobQueueType.Compile, item).Tables[0].Rows.Cast<DataRow>().ToList();
            Assert.Contains(jobs, row => Convert.ToInt64(row["jobkey"]) != key && Convert.ToInt64(row["jobstatus"]) == (long)JobQueueStatus.Wait);
        }

        #endregion

        #region Widgets and dashboards

        [Fact]
        public async Task MyJobQueueWidgetIsEmptyWithoutItsSetting()
        {
            var response = await Send(HttpMethod.Get, "/api/widget/my-job-queue?tabName=Default");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // The per-request user has no stored widget setting, so the list is an empty JSON
            // array.
            Assert.Equal("[]", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task DefaultSettingsListTheExportedWidgets()
        {
            var response = await Send(HttpMethod.Get, "/api/dashboard/default-setting");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Contains("\"name\":\"submission-by-owner\"", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task WidgetListOfAProductHoldsItsOwnAndTheCommonWidgets()
        {
            // Only entries for this product and the shared ones are expected, so Viewer-product
            // widgets must be absent from the body.
            var response = await Send(HttpMethod.Get, "/api/dashboard/widget-list/eCTDXPress");
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            string body = await response.Content.ReadAsStringAsync();
            Assert.Contains("\"name\":\"submission-by-owner\"", body);
            Assert.DoesNotContain("\"product\":\"Viewer\"", body);
        }

        [Fact]
        public async Task NewUserHasNoDefaultDashboardAndNoCollaborationAnalytics()
        {
            var dashboard = await Send(HttpMethod.Get, "/api/dashboard/get-default-dashboard");
            Assert.Equal(HttpStatusCode.OK, dashboard.StatusCode);
            // A new user has no default dashboard, so the name is serialized as null.
            Assert.Equal("{\"name\":null}", await dashboard.Content.ReadAsStringAsync());

            var privilege = await Send(HttpMethod.Get, "/api/dashboard/getPrivilege");
            // The same fresh-user condition yields a plain false for the collaboration privilege.
            Assert.Equal("false", await privilege.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task RunTimesByTypeCountThePublishingJobsOfAPublicationWhoseProductGrantsTheTasks()
        {
            string name = Unique("pubjobs");
            // The token is taken before the inserts, because the ACL row below joins on the user
            // row this call creates.
            string token = StoredUserToken(name);
            // Category > product > publication type > publication, a publishing job of it that ran 90 seconds, and
            // the user's task rights on the product node as the publisher access panel stores them.
            using (var connection = Open())
            using (var command = new NpgsqlCommand(@"WITH c AS (INSERT INTO ipub_explorer (name, type, parentobjectkey, isdeleted) VALUES (@name, 2, 0, 0) RETURNING pubexplorerkey),
                p AS (INSERT INTO ipub_explorer (name, type, parentobjectkey, isdeleted) SELECT @name, 1, pubexplorerkey, 0 FROM c RETURNING pubexplorerkey),
                t AS (INSERT INTO ipub_explorer (name, type, parentobjectkey, isdeleted) SELECT @name, 3, pubexplorerkey, 0 FROM p RETURNING pubexplorerkey),
                pub AS (INSERT INTO ipub_publication (publicationname, publicationtypekey, isdeleted) SELECT @name, pubexplorerkey, 0 FROM t RETURNING publicationkey),
                job AS (INSERT INTO velvovo_jobqueue (jobtype, jobstatus, itemkey, productkey, startdate, enddate, error, warning, information)
                    SELECT @type, 2, publicationkey, (SELECT productkey FROM velvovo_products WHERE productname = 'Publisher'), LOCALTIMESTAMP - interval '1 hour 90 seconds', LOCALTIMESTAMP - interval '1 hour', 0, 0, 0 FROM pub)
                INSERT INTO velvovo_aclentry (objectkey, objecttype, userkey, privilege, productkey)
                SELECT p.pubexplorerkey, @node, u.userkey, @rights, (SELECT productkey FROM velvovo_products WHERE productname = 'VELVOVOPublisher') FROM p, velvovo_usergroup u WHERE u.username = @name", connection))
            {
                // All three explorer nodes and the publication share the unique name; only the ACL
                // join uses it to find the user.
                command.Parameters.AddWithValue("name", name);
                command.Parameters.AddWithValue("type", (long)JobQueueType.Publishing);
                // The rights row targets the product node p, two levels above the publication.
                command.Parameters.AddWithValue("node", (long)VELTATIA.TRS.DB.Interface.Tables.ObjectType.pOBJECTGRANTEDPUBLICATIONS);
                command.Parameters.AddWithValue("rights", (long)VELTATIA.TRS.Common.Data.Interface.Enums.AccessPrivileges.taskView);
                // The job's start and end differ by exactly 90 seconds, ending an hour ago. The
                // ACL join yields one row, because the user name is unique.
                command.ExecuteNonQuery();
            }

            // Sent by hand rather than through Send, so the request runs as the user who owns the
            // rights inserted above.
            var request = new HttpRequestMessage(HttpMethod.Get, "/api/widget/time-process-jobqueue-bytype");
            request.Headers.Add("Authorization", "Bearer " + token);
            var response = await _factory.CreateClient().SendAsync(request);
            // The whole array must equal a single entry totalling 90 seconds. The user's only
            // rights are on this new product, so no other publishing job counts.
            Assert.Equal($"[{{\"jobTypeId\":{(int)JobQueueType.Publishing},\"jobType\":\"Publishing\",\"total\":90}}]", await response.Content.ReadAsStringAsync());
        }

        #endregion

        #region Error paths

        [Theory]
        [InlineData("GET", "/api/job/1")]
        [InlineData("GET", "/api/widget/my-job-queue")]
        [InlineData("GET", "/api/dashboard/default-setting")]
        [InlineData("GET", "/api/dms/folder/isCachedCredential?driverName=x&volumeName=y")]
        public async Task CallerWithoutTokenIsRefused(string method, string path)
        {
            // No Authorization header is sent, so every listed route, including the DMS one, must
            // answer 401.
            var response = await Send(new HttpMethod(method), path, withToken: false);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        [Theory]
        [InlineData("PUT", "/api/job/SetPriorityJobById/-1/0")]
        [InlineData("DELETE", "/api/job/DeleteJobById/-1")]
        [InlineData("POST", "/api/job/RequeueJobById/-1/0")]
        public async Task NegativeJobIdIsABadRequest(string method, string path)
        {
            // A valid token is still attached, so the 400 comes from the negative id and not from
            // authentication.
            var response = await Send(new HttpMethod(method), path);
            Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        }

        [Theory]
        [InlineData("GET", "/api/job/JobOptionsById/{0}")]
        [InlineData("PUT", "/api/job/SetPriorityJobById/{0}/0")]
        [InlineData("DELETE", "/api/job/DeleteJobById/{0}")]
        [InlineData("POST", "/api/job/RequeueJobById/{0}/0")]
        public async Task UnknownJobIdIsAServerError(string method, string path)
        {
            // Creating and then deleting a job yields a key that is known to have no row.
            long unknown = InsertJob(Unique("gone"));
            Repository().Delete(unknown);

            var response = await Send(new HttpMethod(method), string.Format(path, unknown));
            Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        }

        #endregion

        #region DB job queue rules

        [Fact]
        public void AJobRowRoundTripsWithItsEmptyValues()
        {
            var repository = Repository();
            string item = Unique("row");
            // Only type, status, item name and creation date are set; the rest stays empty and
            // must read back as null.
            long? key = repository.AddNew(new VelvovoJobqueue { JobType = (long)JobQueueType.Export, JobStatus = (long)JobQueueStatus.Wait, ItemName = item, CreationDate = DateTime.Now });
            // AddNew returns a nullable key; a null key fails this comparison.
            Assert.True(key > 0);

            VelvovoJobqueue found = repository.Find(key.Value);
            Assert.Equal(item, found.ItemName);
            Assert.Null(found.StartDate);
            Assert.Null(found.ServerName);

            found.Priority = 4;
            // Update and Delete each report one affected row.
            Assert.Equal(1, repository.Update(found));
            Assert.Equal(4, repository.Find(key.Value).Priority);
            Assert.Equal(1, repository.Delete(key.Value));
            // Find returns null once the row is gone.
            Assert.Null(repository.Find(key.Value));
        }

        [Fact]
        public void OnlyOneServerClaimsAWaitingJob()
        {
            var repository = Repository();
            long key = InsertJob(Unique("claim"));

            // The first claim of a waiting job succeeds, and the second server's claim of the same
            // key is refused.
            Assert.True(repository.Dequeue(key, "server-a"));
            Assert.False(repository.Dequeue(key, "server-b"));
            Assert.Equal("server-a", JobColumn(key, "servername"));
            // A successful claim records the server name and moves the job to InProgress.
            Assert.Equal((long)JobQueueStatus.InProgress, Convert.ToInt64(JobColumn(key, "jobstatus")));
        }

        [Fact]
        public void FinishedJobCannotBeClaimed()
        {
            long key = InsertJob(Unique("done"), status: JobQueueStatus.Succeeded);
            // Only a waiting job can be claimed; a succeeded one is refused.
            Assert.False(Repository().Dequeue(key, "server-a"));
        }

        [Fact]
        public void DirtyJobsAreTheServersJobsInProgressOfTheGivenTypes()
        {
            var repository = Repository();
            // A unique server name keeps other tests' in-progress jobs out of the result.
            string server = Unique("srv");
            long compile = InsertJob(Unique("dirty"));
            long export = InsertJob(Unique("dirty"), JobQueueType.Export);
            long other = InsertJob(Unique("dirty"));
            repository.Dequeue(compile, server);
            repository.Dequeue(export, server);
            // The third job is claimed under a different server name, so it must not count as this
            // server's job.
            repository.Dequeue(other, server + "x");

            var keys = repository.DirtyJobs(new[] { (long)JobQueueType.Compile }, (long)JobQueueStatus.InProgress, server)
                .Tables[0].Rows.Cast<DataRow>().Select(row => Convert.ToInt64(row["jobkey"])).ToList();
            // The export job is excluded by type and the third job by server, leaving only the
            // compile job.
            Assert.Equal(new[] { compile }, keys);
        }

        [Fact]
        public void JobsAreFilteredByTypeAndStatusTogether()
        {
            string item = Unique("filter");
            long waitingCompile = InsertJob(item);
            // These two rows each match only one of the two filters.
            InsertJob(item, JobQueueType.Export);
            InsertJob(item, status: JobQueueStatus.Failed);

            var keys = Repository().GetJobsByTypeAndStatus(new List<long> { (long)JobQueueType.Compile }, new List<long> { (long)JobQueueStatus.Wait })
                .Tables[0].Rows.Cast<DataRow>().Where(row => Convert.ToString(row["itemname"]) == item).Select(row => Convert.ToInt64(row["jobkey"])).ToList();
            Assert.Equal(new[] { waitingCompile }, keys);
        }

        [Fact]
        public void RunTimesCountFinishedRecentJobsOfValidTypesUnderTheWidgetsProductNames()
        {
            // A random application key written as itemkey marks the inserted rows, so the result
            // can be filtered to them.
            long application = new Random().Next(100000000, int.MaxValue);
            using (var connection = Open())
            using (var command = new NpgsqlCommand(@"INSERT INTO velvovo_jobqueue (jobtype, jobstatus, itemkey, productkey, startdate, enddate, error, warning, information)
                SELECT v.jobtype, 2, @app, (SELECT productkey FROM velvovo_products WHERE productname = 'Publisher'), LOCALTIMESTAMP - v.age - v.run, LOCALTIMESTAMP - v.age, 0, 0, 0
                FROM (VALUES (7, interval '1 hour', interval '90 seconds'), (4, interval '1 hour', interval '30 seconds'), (7, interval '20 days', interval '10 seconds')) AS v(jobtype, age, run)", connection))
            {
                command.Parameters.AddWithValue("app", application);
                command.ExecuteNonQuery();
            }
            // Adds a waiting row with no start or end date.
            InsertJob(Unique("unfinished"));

            // Type 4 is listed in the second argument and drops out, and the twenty-day-old row is
            // not counted. Only the 90-second type-7 row remains.
            var rows = Repository().GetTimeProcessJobQueueWidgetByJobType(7, new List<int> { 4 }).Rows.Cast<DataRow>()
                .Where(row => Convert.ToInt64(row["APPLICATIONKEY"]) == application).ToList();
            var row = Assert.Single(rows);
            Assert.Equal(7, Convert.ToInt32(row["JOBTYPE"]));
            Assert.Equal(90, Convert.ToInt32(row["TOTALSECOND"]));
            // The row is labelled Publishing, although the job's product key points at the
            // Publisher product.
            Assert.Equal("Publishing", row["PRODUCTNAME"]);
        }

        [Fact]
        public void MyJobQueueIsTheUsersJobsNewestFirstWithoutTheInvalidTypes()
        {
            var repository = Repository();
            string user = Unique("me");
            // Three jobs are created for a unique user in order: compile, export, compile.
            var keys = new[] { JobQueueType.Compile, JobQueueType.Export, JobQueueType.Compile }
                .Select(type => repository.AddNew(new VelvovoJobqueue { JobType = (long)type, UserName = user, CreationDate = DateTime.Now }).Value).ToList();

            var listed = repository.GetMyJobQueueWidget(user, new List<int> { (int)JobQueueType.Export }).Rows.Cast<DataRow>()
                .Select(row => Convert.ToInt64(row["jobkey"])).ToList();
            // The export job is excluded, and the remaining two come newest first, so the third
            // key precedes the first.
            Assert.Equal(new[] { keys[2], keys[0] }, listed);
        }

        #endregion
    }
}
