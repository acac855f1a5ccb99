/*
 * Adds hyperlinks with Deleted set to 1 and with no mark, then runs the archive service. It checks
 * that only marked links leave lm_hyperlink, and that archiving a publication leaves deleted links
 * outside that publication untouched.
 */
using System;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Contract;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// Archiving deleted hyperlinks moves them out of lm_hyperlink into lm_hyperlinkarchive and
    /// counts them; a link not marked deleted stays.
    /// </summary>
    public class TableArchiveTests
    {
        [Fact]
        public void ArchiveDeletedHyperlinks_MovesOnlyDeletedLinks()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            IDBHyperlinkService links = container.Resolve<IDBHyperlinkService>();
            long? kept = links.AddNew(new LmHyperlink { DocumentKey = 1, Linktext = "kept" });
            long? deleted = links.AddNew(new LmHyperlink { DocumentKey = 1, Linktext = "deleted", Deleted = 1 });

            // The count is only checked to be at least one, because deleted links left by other
            // tests or runs are archived in the same call.
            long archived = container.Resolve<IDBTableArchiveService>().ArchiveDeletedHyperlinks("archivist");

            Assert.True(archived >= 1);
            Assert.Null(links.Find(deleted.Value));
            Assert.NotNull(links.Find(kept.Value));
        }

        [Fact]
        public void ArchivePublication_LeavesTheDeletedLinksOutsideThePublication()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            IDBHyperlinkService links = container.Resolve<IDBHyperlinkService>();
            long? deleted = links.AddNew(new LmHyperlink { DocumentKey = 1, Linktext = "deleted", Deleted = 1 });
            // The fakes chain so that IServiceHelper.LoginService.User.Name gives "archivist".
            // Every other member returns null or a default.
            var user = Dms.FileBaseCacheTests.Fake<IUser>.Create((m, a) => m.Name == "get_Name" ? "archivist" : null);
            var login = Dms.FileBaseCacheTests.Fake<ILoginService>.Create((m, a) => m.Name == "get_User" ? user : null);
            container.RegisterInstance(Dms.FileBaseCacheTests.Fake<IServiceHelper>.Create((m, a) => m.Name == "get_LoginService" ? login : null));

            // Resolves the concrete TableArchiveService so that it picks up the registered fake
            // helper. Publication 1 is archived, and the deleted link must still be found
            // afterwards.
            container.Resolve<TableArchiveService>().ArchivePublication(true, false, false, 1);

            Assert.NotNull(links.Find(deleted.Value));
        }
    }
}
