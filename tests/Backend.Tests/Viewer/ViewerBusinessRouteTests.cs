using System;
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
        private const string Key = "viewer-business-route-tests-signing-key-of-sixty-four-chars-0000";

        public ViewerBusinessRouteTests(WebApplicationFactory<Program> factory)
            : base(factory, Key)
        {
        }

        #region Caching job reports
        [Fact]
        public async Task ACachingJobIsReportedWithinItsDatesAndItsLogByTheJobsKey()
        {
            var start = new DateTime(1900, 1, 1).AddDays(new Random().Next(36500)).AddHours(10);
            var jobId = 9000000000L + new Random().Next();
            var job = (long)Sql("INSERT INTO vwr_cachingjob (jobid, startdatetime, statusflag, jobtype) VALUES (@job, @start, 1, 0) RETURNING id", ("job", jobId), ("start", start));
            var step = Unique("step-");
            Sql("INSERT INTO vwr_cachinglog (cachingjobid, startdatetime, action, objecttype, objectname, status, stringresourceid) VALUES (@job, @start, 'Cache', 'Submission', @step, 1, '')",
                ("job", job), ("start", start), ("step", step));

            var report = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/get-cachingjob",
                "{\"JobId\":" + jobId + ",\"StartDateTime\":\"1900/01/01\",\"EndDateTime\":\"2000/01/01\",\"PageIndex\":1,\"PageSize\":10}"));
            Assert.Equal(job, (long)Assert.Single(report["jobViewList"])["id"]);
            var log = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/CachingJob/get-cachinglog", "{\"CachingJobId\":" + job + ",\"PageIndex\":1,\"PageSize\":10,\"Lang\":\"en-US\"}"));
            Assert.Equal(step, (string)Assert.Single(log["logViewList"])["objectName"]);

            // The job view's report reads the screen's eight column filters; the day range holds the job.
            var day = start.ToString("yyyy/MM/dd");
            var filters = new JArray();
            for (var i = 0; i < 8; i++)
            {
                filters.Add(new JObject { ["ColumnName"] = "Column" + i, ["Type"] = 1, ["Value"] = "" });
            }

            var jobView = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/GetCachingJobReport",
                new JObject { ["StartDateTime"] = day, ["EndDateTime"] = day, ["PageIndex"] = 1, ["PageSize"] = 50, ["FilterObjectList"] = filters }.ToString()));
            Assert.Contains(jobView["jobViewList"], j => (long)j["id"] == job);

            // The job view's log of the job, each row described from its fields (it has no resource text).
            var jobLog = JObject.Parse(await Send(HttpMethod.Post, "/api/viewer/JobView/GetCachingLogRecordByLogCondition",
                new JObject { ["JobId"] = job, ["PageIndex"] = 1, ["PageSize"] = 10, ["Lang"] = "en-US", ["FilterObjectList"] = new JArray() }.ToString()));
            var row = Assert.Single(jobLog["logViewlList"]);
            Assert.Equal(step, (string)row["objectName"]);
            Assert.Equal("Cache Submission " + step, ((string)row["stringResourceID"]).TrimEnd());
        }
        #endregion

        #region Error paths
        [Theory]
        [InlineData("/api/viewer/JobView/IsAllLogSuccess/1")]
        [InlineData("/api/viewer/CachingJob/getdifftime")]
        public async Task AnUnsignedCallIsRefused(string path)
        {
            var response = await _factory.CreateClient().GetAsync(path);
            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }
        #endregion
    }
}
