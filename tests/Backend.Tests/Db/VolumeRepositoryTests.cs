/*
 * Runs a volume row through add, find, lock status and delete on the repository that Unity builds,
 * then runs a one-level bulk node insert under a parent node. Both tests use publication key -42,
 * so their rows stay apart from real publications. The volume test checks that a second delete of
 * the same key returns 0.
 */
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// A volume row added, read and deleted on the real PostgreSQL, through the repository that
    /// Unity builds: repository, service factory, in-process DB service, VolumeDBAccess.
    /// </summary>
    public class VolumeRepositoryTests
    {
        private static IDBVolumeRepository CreateRepository()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();
            // A new container is built for each call, so each test resolves its own repository.
            return container.Resolve<IDBVolumeRepository>();
        }

        [Fact]
        public void AddFindDelete_RoundTripsAVolumeRow()
        {
            IDBVolumeRepository repository = CreateRepository();
            var volume = new IpubVolume
            {
                VolumeName = "Volume 1",
                PublicationKey = -42, // no publication has it
                IsLocked = 0,
                MasterPageType = 1,
                SortOrder = 2.5,
                OutputLocation = "/out/volume1",
                Outputpdfversion = "1.7"
            };

            long? key = repository.AddNew(volume);
            Assert.True(key > 0);

            IpubVolume found = repository.Find(key.Value);
            Assert.Equal("Volume 1", found.VolumeName);
            Assert.Equal(-42, found.PublicationKey);
            Assert.Equal(2.5, found.SortOrder);
            // The volume sets no cover page, so CoverPageKey must come back null.
            Assert.Null(found.CoverPageKey);
            Assert.Equal("/out/volume1", found.OutputLocation);
            // GetLockStatus reads back the IsLocked value of 0 that was written.
            Assert.Equal(0, repository.GetLockStatus(key.Value));

            Assert.Equal(1, repository.Delete(key.Value));
            Assert.Null(repository.Find(key.Value));
            Assert.Equal(0, repository.Delete(key.Value));
        }

        [Fact]
        public void BulkInsertNodesSingleLevel_LinksTheNodesToTheGivenParent()
        {
            var nodes = DbTestSettings.ServiceContainer().Resolve<IDBNodeRepository>();
            // The parent node is stored with ParentNodeKey -1.
            long parent = nodes.AddNew(new IpubNode { NodeTitle = "Document", ParentNodeKey = -1, PublicationKey = -42 }).Value;

            // The child is passed with ParentNodeKey -1 as well, so the assert below shows the
            // bulk insert sets the parent from its first argument.
            long[] keys = nodes.BulkInsertNodesSingleLevel(parent, new[] { new IpubNode { NodeTitle = "Document - 5", ParentNodeKey = -1, PublicationKey = -42 } }).ToArray();

            // keys[0] is the key of the one node inserted, and Find must show it under the parent.
            Assert.Equal(parent, nodes.Find(keys[0]).ParentNodeKey);
        }
    }
}
