/*
 * Integration tests that drive the viewer's CachingJob and JobView HTTP routes through the
 * in-process host built by WebApplicationFactory. Each test first seeds vwr_cachingjob and
 * vwr_cachinglog rows with raw SQL, then reads the results back as JSON reports, exported CSV
 * files on disk, or row counts after a delete. Every test places its rows on a random day or under
 * a Unique folder or step name, so the date window or a filter can pick them out among other
 * tests' rows. The Sql, Unique and Send helpers and _factory come from ViewerRouteTestBase, which
 * receives the signing key below. The last test bypasses Send and calls a bare client from the
 * factory.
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
    /// The viewer's job and caching controllers answer through the program's host; a call without a
    /// signed token is refused before it reaches them.
    /// </summary>
    public class ViewerBusinessRouteTests : ViewerRouteTestBase, IClassFixture<WebApplicationFactory<Program>>
    {
        /// <summary>
        /// Passed to ViewerRouteTestBase together with the factory; the text is exactly sixty-four
        /// characters long.
        /// </summary>
        private const string Key = "viewer-business-route-tests-signing-key-of-sixty-four-chars-0000";

        /// <summary>
        /// xUnit supplies the factory through IClassFixture, so all tests in this class share one
        /// host.
        /// </summary>
        public ViewerBusinessRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        #region Caching job reports
        [Fact]
        public async Task ACachingJobIsReportedWithinItsDatesAndItsLogByTheJobsKey()
        {
            // Next(36500) is at most 36499 days after 1900-01-01, which is 1999-12-07, so start
            // always falls inside the 1900/01/01–2000/01/01 window queried below; the time is
            // 10:00.
            var start = new DateTime(1900, 1, 1).AddDays(new Random().Next(36500)).AddHours(10);
            // 9,000,000,000 plus a non-negative int needs a long; this business JobId is the
            // report's filter, while the row's own id comes back from RETURNING.
            var jobId = 9000000000L + new Random().Next();
            var job = (long)Sql("INSERT INTO vwr_cachingjob (jobid, startdatetime, statusflag, jobtype) VALUES (@job, @start, 1, 0) RETURNING id", ("job", jobId), ("start", start));
            var step = Unique("step-");
            Sql("INSERT INTO vwr_cachinglog (cachingjobid, startdatetime, action, objecttype, objectname, status, stringresourceid) VALUES (@job, @start, 'Cache', 'Submission', @step, 1, '')",
                ("job", job), ("start", start), ("step", step));

            // Assert.Single requires that the JobId filter and the century window match exactly
            // one job, and that its id is the seeded row's id.
            var report = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/get-cachingjob",
                "{\"JobId\":" + jobId + ",\"StartDateTime\":\"1900/01/01\",\"EndDateTime\":\"2000/01/01\",\"PageIndex\":1,\"PageSize\":10}"));
            Assert.Equal(job, (long)Assert.Single(report["jobViewList"])["id"]);
            // The log route is keyed by the job row's id (job), not by the JobId filter value used
            // above.
            var log = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/get-cachinglog", "{\"CachingJobId\":" + job + ",\"PageIndex\":1,\"PageSize\":10,\"Lang\":\"en-US\"}"));
            Assert.Equal(step, (string)Assert.Single(log["logViewList"])["objectName"]);

            // The job view's report reads the screen's eight column filters; the day range holds the job.
            var day = start.ToString("yyyy/MM/dd");
            // Every filter has an empty Value, and the assertion below expects the job to survive
            // all eight.
            var filters = new JArray();
            for (var i = 0; i < 8; i++)
            {
                filters.Add(new JObject { ["ColumnName"] = "Column" + i, ["Type"] = 1, ["Value"] = "" });
            }

            // The start and end dates are both the job's own day; Contains rather than Single,
            // since other jobs may share that day.
            var jobView = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/GetCachingJobReport",
                new JObject { ["StartDateTime"] = day, ["EndDateTime"] = day, ["PageIndex"] = 1, ["PageSize"] = 50, ["FilterObjectList"] = filters }.ToString()));
            Assert.Contains(jobView["jobViewList"], j => (long)j["id"] == job);

            // The job view's log of the job, each row described from its fields (it has no resource text).
            var jobLog = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/GetCachingLogRecordByLogCondition",
                new JObject { ["JobId"] = job, ["PageIndex"] = 1, ["PageSize"] = 10, ["Lang"] = "en-US", ["FilterObjectList"] = new JArray() }.ToString()));
            // The list is read under the key as the response spells it.
            var row = Assert.Single(jobLog["logViewlList"]);
            Assert.Equal(step, (string)row["objectName"]);
            // stringResourceID was seeded empty, so the route builds the text from action,
            // objecttype and objectname: for step "step-x" it expects "Cache Submission step-x",
            // with trailing spaces trimmed first.
            Assert.Equal("Cache Submission " + step, ((string)row["stringResourceID"]).TrimEnd());
        }

        [Fact]
        public async Task TheCachingJobReportsStatusFiltersTakeTheWholeStatusName()
        {
            // A unique folder name lets the FolderName filter isolate the two jobs this test
            // creates.
            var folder = Unique("status-");
            // Inserts a job at 1960-06-01 10:00 with the given status flag under the shared folder
            // and returns its id.
            long Job(int status) => (long)Sql("INSERT INTO vwr_cachingjob (startdatetime, statusflag, jobtype, foldername) VALUES ('1960-06-01 10:00', @status, 0, @folder) RETURNING id", ("status", status), ("folder", folder));
            var (completed, withError) = (Job(1), Job(4));

            // The folder filter keeps the report to these two jobs: one Completed, one Completed_With_Error.
            async Task<long[]> Jobs(string type, string value) => JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/get-cachingjob", new JObject
            {
                ["StartDateTime"] = "1960/06/01", ["EndDateTime"] = "1960/06/02", ["PageIndex"] = 1, ["PageSize"] = 10,
                ["FilterObjectList"] = new JArray(new JObject { ["ColumnName"] = "FolderName", ["Type"] = "EqualTo", ["Value"] = folder },
                    new JObject { ["ColumnName"] = "StatusFlag", ["Type"] = type, ["Value"] = value })
            }.ToString()))["jobViewList"].Select(j => (long)j["id"]).OrderBy(id => id).ToArray();
            // "Completed" is a prefix of "Completed_With_Error", yet EqualTo keeps only status 1:
            // the filter compares the whole name.
            Assert.Equal(new[] { completed }, await Jobs("EqualTo", "Completed"));
            // IsNotEmpty ignores its empty value and keeps both jobs.
            Assert.Equal(new[] { completed, withError }, await Jobs("IsNotEmpty", ""));
        }

        [Fact]
        public async Task TheJobViewsColumnFiltersNarrowItsJobAndLogReports()
        {
            var folder = Unique("folder-");
            long Job(string name, int status) => (long)Sql("INSERT INTO vwr_cachingjob (startdatetime, statusflag, jobtype, foldername) VALUES ('1950-06-01 10:00', @status, 0, @name) RETURNING id", ("status", status), ("name", name));
            // The third job, with status 3, is discarded; it only needs to exist so that the
            // filters can exclude it.
            var (one, two, _) = (Job(folder + "-one", 1), Job(folder + "-two", 1), Job(folder + "-three", 3));
            foreach (var step in new[] { "document", "folder" })
            {
                // Two log rows for job one, named "document" and "folder", for the log filter at
                // the end.
                Sql("INSERT INTO vwr_cachinglog (cachingjobid, startdatetime, action, objecttype, objectname, status, stringresourceid) VALUES (@job, '1950-06-01 10:00', 'Cache', 'Submission', @step, 1, '')", ("job", one), ("step", step));
            }

            // The grid sends eight filters: FolderName third, StatusFlag eighth.
            JObject Filter(string column = null, string type = "None", string value = null) => new JObject { ["ColumnName"] = column, ["Type"] = type, ["Value"] = value };
            // Filter() with no arguments is a "None" placeholder that holds a position in the
            // grid's eight slots.
            async Task<long[]> Jobs(JObject folderFilter, JObject statusFilter) => JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/GetCachingJobReport", new JObject
            {
                ["StartDateTime"] = "1950/06/01", ["EndDateTime"] = "1950/06/01", ["PageIndex"] = 1, ["PageSize"] = 50,
                ["FilterObjectList"] = new JArray(Filter(), Filter(), folderFilter, Filter(), Filter(), Filter(), Filter(), statusFilter)
            }.ToString()))["jobViewList"].Select(j => (long)j["id"]).OrderBy(id => id).ToArray();
            // "-TWO" in upper case still matches "-two", so EqualTo on FolderName ignores case.
            Assert.Equal(new[] { two }, await Jobs(Filter("FolderName", "EqualTo", folder + "-TWO"), Filter()));
            // The upper-cased prefix matches all three folders; StatusFlag EqualTo Completed then
            // drops the status-3 job, leaving one and two.
            Assert.Equal(new[] { one, two }, await Jobs(Filter("FolderName", "StartsWith", folder.ToUpperInvariant()), Filter("StatusFlag", "EqualTo", "Completed")));

            var log = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/GetCachingLogRecordByLogCondition", new JObject
            {
                ["JobId"] = one, ["PageIndex"] = 1, ["PageSize"] = 10, ["Lang"] = "en-US", ["FilterObjectList"] = new JArray(Filter("ObjectName", "StartsWith", "doc"))
            }.ToString()));
            // StartsWith "doc" keeps "document" and drops "folder".
            Assert.Equal("document", (string)Assert.Single(log["logViewlList"])["objectName"]);
        }

        [Fact]
        public async Task ACachingJobIsExportedWithTheTextsOfItsDossierTypeJobTypeAndStatusAndThenDeleted()
        {
            // A day of its own (before the other tests' jobs), as the export-and-delete takes every job of the days.
            var start = new DateTime(1800, 1, 1).AddDays(new Random().Next(36500)).AddHours(10);
            // The unique folder name is what the CSV assertion looks for.
            var folder = Unique("export-");
            // Seeds status 1, job type 0 and dossier type 6; the export must write these as texts,
            // not numbers.
            var job = (long)Sql("INSERT INTO vwr_cachingjob (startdatetime, statusflag, jobtype, dossiertype, foldername) VALUES (@start, 1, 0, 6, @folder) RETURNING id", ("start", start), ("folder", folder));
            Sql("INSERT INTO vwr_cachinglog (cachingjobid, startdatetime, action, objecttype, objectname, status, stringresourceid) VALUES (@job, @start, 'Cache', 'Submission', 'step', 1, '')", ("job", job), ("start", start));
            // The window runs from the job's day to the following day, with no column filters.
            var condition = new JObject { ["StartDateTime"] = start.ToString("yyyy/MM/dd"), ["EndDateTime"] = start.AddDays(1).ToString("yyyy/MM/dd"), ["FilterObjectList"] = new JArray() }.ToString();

            // /false exports without deleting; the response is an array of file paths that the
            // test then reads straight from disk.
            var files = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/export-cachingjob/false", condition)).Select(f => (string)f).ToArray();
            Assert.Contains($"\"Completed\",\"Discovery\",\"\",\"{folder}\",\"None\"", System.IO.File.ReadAllText(files.Single(f => f.EndsWith("CachingJob.csv"))));
            Assert.Contains(files, f => f.EndsWith("CachingLog_1.csv"));

            // /true exports again and deletes; two files come back, and the job's row is gone
            // afterwards.
            Assert.Equal(2, JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/export-cachingjob/true", condition)).Count);
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_cachingjob WHERE id = @job", ("job", job)));
        }

        [Fact]
        public async Task ACachingJobWhoseLogRowsCarryTheAgentsMessageIdsIsExportedWithTheirTextsAndThenDeleted()
        {
            var start = new DateTime(1800, 1, 1).AddDays(new Random().Next(36500)).AddHours(10);
            var job = (long)Sql("INSERT INTO vwr_cachingjob (startdatetime, statusflag, jobtype, foldername) VALUES (@start, 1, 0, 'agent') RETURNING id", ("start", start));
            // Every message id the agents' JobLogger writes into a log row.
            var ids = ("submission.register.completed.1 submission.modified.register.completed.2 submission.update.completed.1 submission.remove.completed.1 " +
                "submission.index.regional.cache.completed.1 submission.register.failed.3 submission.modified.register.failed.3 submission.remove.failed.3 " +
                "submission.index.regional.cache.failed.3 submission.index.regional.failed.5 submission.dtd.not.supported invalid.sequence.number " +
                "dossier.register.failed.specialchars dossier.register.failed.3 dossier.update.failed.3 dossier.remove.failed.3 correspondence.update.failed.3 " +
                "dossier.register.completed.1 dossier.update.completed.1 dossier.remove.completed.1 correspondence.update.completed.1 repository.monitor.failed.2").Split(' ');
            // unnest(@ids) inserts one log row per message id, all for the same job and time, with
            // the string array bound as one parameter.
            Sql("INSERT INTO vwr_cachinglog (cachingjobid, startdatetime, action, objecttype, objectname, status, stringresourceid) SELECT @job, @start, 'Create', 'Dossier', 'agent', 1, unnest(@ids)",
                ("job", job), ("start", start), ("ids", ids));
            var condition = new JObject { ["StartDateTime"] = start.ToString("yyyy/MM/dd"), ["EndDateTime"] = start.AddDays(1).ToString("yyyy/MM/dd"), ["FilterObjectList"] = new JArray() }.ToString();

            var files = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/export-cachingjob/false", condition)).Select(f => (string)f).ToArray();
            var log = System.IO.File.ReadAllText(files.Single(f => f.EndsWith("CachingLog_1.csv")));
            // Two samples: each expected text is the message rendered in words, followed by
            // "agent", the value given to these rows.
            Assert.Contains("\"Dossier register completed agent\"", log);
            Assert.Contains("\"Submission index regional cache completed agent\"", log);

            Assert.Equal(2, JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/export-cachingjob/true", condition)).Count);
            // After the deleting export, no log row of the job remains.
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_cachinglog WHERE cachingjobid = @job", ("job", job)));
        }

        [Fact]
        public async Task AnExportedCachingJobFileIsDownloadedButAFileOutsideTheExportsIsNot()
        {
            var start = new DateTime(1800, 1, 1).AddDays(new Random().Next(36500)).AddHours(10);
            var folder = Unique("download-");
            Sql("INSERT INTO vwr_cachingjob (startdatetime, statusflag, jobtype, foldername) VALUES (@start, 1, 0, @folder)", ("start", start), ("folder", folder));
            var condition = new JObject { ["StartDateTime"] = start.ToString("yyyy/MM/dd"), ["EndDateTime"] = start.AddDays(1).ToString("yyyy/MM/dd"), ["FilterObjectList"] = new JArray() }.ToString();
            var file = JArray.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/export-cachingjob/false", condition)).Select(f => (string)f).Single(f => f.EndsWith("CachingJob.csv"));
            // A file in the temp folder that holds the same folder text but was never produced by
            // the export.
            var outside = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Unique("outside-") + ".csv");
            System.IO.File.WriteAllText(outside, folder);

            // The exported path is escaped into the filePath query, and the downloaded body
            // contains the folder name.
            Assert.Contains(folder, await Send(HttpMethod.Get, "/api/viewer/CachingJob/caching-job-file?filePath=" + Uri.EscapeDataString(file)));
            // Send is told to expect 500 for the outside path, even though that file exists and
            // holds the same text.
            await Send(HttpMethod.Get, "/api/viewer/CachingJob/caching-job-file?filePath=" + Uri.EscapeDataString(outside), expected: HttpStatusCode.InternalServerError);
        }

        [Fact]
        public async Task TheJobViewExportsAJobAndItsLogToFilesAndDeletesThem()
        {
            var start = new DateTime(1800, 1, 1).AddDays(new Random().Next(36500)).AddHours(10);
            var step = Unique("step-");
            var job = (long)Sql("INSERT INTO vwr_cachingjob (startdatetime, statusflag, jobtype, foldername) VALUES (@start, 1, 0, @step) RETURNING id", ("start", start), ("step", step));
            Sql("INSERT INTO vwr_cachinglog (cachingjobid, startdatetime, action, objecttype, objectname, status, stringresourceid) VALUES (@job, @start, 'Cache', 'Submission', @step, 1, '')",
                ("job", job), ("start", start), ("step", step));

            var day = start.ToString("yyyy/MM/dd");
            // -1 is given for JobType, DossierType and Status, and the job (type 0, status 1) is
            // still exported; the paths are read from "item2".
            var files = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/ExportAndDeleteCachingJob/true",
                new JObject { ["StartDateTime"] = day, ["EndDateTime"] = day, ["JobType"] = "-1", ["DossierType"] = "-1", ["Status"] = "-1", ["Lang"] = "en-US" }.ToString()))["item2"].Select(f => (string)f).ToList();
            // The job file comes first and the log file second, which is why files[1] is the log.
            Assert.Equal(new[] { "CachingJob.csv", "CachingLog_1.csv" }, files.Select(System.IO.Path.GetFileName));
            Assert.Contains(step, System.IO.File.ReadAllText(files[1]));
            // The /true route also removes the job's log rows.
            Assert.Equal(0L, Sql("SELECT count(*) FROM vwr_cachinglog WHERE cachingjobid = @job", ("job", job)));
        }
        #endregion

        #region Error paths
        /// <summary>
        /// Both routes are plain GETs, and neither is reached without a token.
        /// </summary>
        [Theory]
        [InlineData("/api/viewer/JobView/IsAllLogSuccess/1")]
        [InlineData("/api/viewer/CachingJob/getdifftime")]
        public async Task AnUnsignedCallIsRefused(string path)
        {
            // A bare client from the factory, not Send, so no signed token goes with the request.
            var response = await _factory.CreateClient().GetAsync(path);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
        #endregion
    }
}
