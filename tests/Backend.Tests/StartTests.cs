/*
 * The whole web program is booted in memory through WebApplicationFactory, which the class fixture
 * builds once for all tests here. The Unity container is taken from the host's service provider.
 * The tests check that it serves the repositories and configured classes, that factories with
 * arguments pick a matching constructor, and that a job logger stores its lines. The last test
 * sends a request through the in-memory client.
 */
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Unity;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.API.Viewer.Plugin;
using Xunit;

// The program's settings (AppSetting) are one static collection that the start, the DB and the
// settings tests all write, so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    public class StartTests : IClassFixture<WebApplicationFactory<Program>>
    {
        private readonly WebApplicationFactory<Program> _factory;

        public StartTests(WebApplicationFactory<Program> factory)
        {
            _factory = factory;
        }

        [Fact]
        public void TheProgramsContainerServesTheDbAndDmsRepositories()
        {
            // The Unity container is itself registered among the host's services, which is why it
            // can be fetched and cast.
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            Assert.NotNull(container.Resolve<IDBVolumeRepository>());
            Assert.NotNull(container.Resolve<IDmsMetaRepository>());
        }

        [Fact]
        public void TheProgramsContainerServesTheClassesOfItsUnityConfiguration()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            Assert.IsType<VELTATIA.TRS.Common.Core.Logic.TableArchiveService>(container.Resolve<VELTATIA.TRS.Common.Core.Interface.ITableArchiveService>());
        }

        [Fact]
        public void FactoriesWithArgumentsBuildTheRegisteredTypeThroughItsMatchingConstructor()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            // The string-argument factory builds FilePath through a constructor that takes that
            // string, and the string is kept as FullName.
            var path = container.Resolve<System.Func<string, VELTATIA.TRS.eCTD.Core.Interface.Dms.IFilePath>>()("File System/Vol1/m1/index.xml");
            Assert.IsType<VELTATIA.TRS.eCTD.Core.Base.Dms.FilePath>(path);
            Assert.Equal("File System/Vol1/m1/index.xml", path.FullName);
            var lifeCycle = container.Resolve<VELTATIA.TRS.Common.Core.Interface.ILifeCycleFolder>();
            Assert.IsType<VELTATIA.TRS.Common.Core.Logic.LifeCycleFolder>(lifeCycle.CreateLifeCycleFolderWithParam(null));
            // Resolving a factory whose argument type fits no constructor still succeeds, and the
            // exception comes only when the factory is called with 7.
            Assert.Throws<System.InvalidOperationException>(() => container.Resolve<System.Func<int, VELTATIA.TRS.eCTD.Core.Interface.Dms.IFilePath>>()(7));
        }

        [Fact]
        public void AJobsLoggerSavesItsLinesIntoTheJobsTaskLog()
        {
            var container = (IUnityContainer)_factory.Services.GetService(typeof(IUnityContainer));
            // Ticks modulo 1000000000 gives an ID in that range that is unlikely to have log lines
            // already, and Assert.Single below relies on that.
            var job = new VELTATIA.TRS.Job.Logic.JobQueue { ID = System.DateTime.Now.Ticks % 1000000000 };
            // The logger is made by hand around its job, and BuildUp fills in the dependencies the
            // container injects.
            var logger = container.BuildUp(new VELTATIA.TRS.Job.Logic.JobLogger(job));
            logger.Error(new VELTATIA.TRS.Common.Logging.LogEntry.LogEntry((string)null, "compile failed"), new System.Exception("disk full"));
            // Save runs before the read, and the read goes through the task-log factory for the
            // same job.
            logger.Save();
            var lines = container.Resolve<System.Func<VELTATIA.TRS.Job.Interface.IJob, VELTATIA.TRS.Common.Core.Interface.ITaskLog>>()(job).GetTaskLogs(job)
                .Cast<VELTATIA.TRS.Common.Core.Interface.ITaskLog>().ToList();
            var line = Assert.Single(lines);
            Assert.Equal(VELTATIA.TRS.Common.Data.Interface.Enums.ErrorType.Error, line.Type);
            // The stored text is the entry's message, and the exception's text does not replace
            // it.
            Assert.Equal("compile failed", line.Text);
        }

        [Fact]
        public async Task UnknownRouteAnswersNotFound()
        {
            // A path the program does not map gets 404 rather than an error.
            var response = await _factory.CreateClient().GetAsync("/no/such/route");
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        }
    }
}
