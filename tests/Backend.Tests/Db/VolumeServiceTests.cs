using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// A volume row added, read, updated and deleted on the real PostgreSQL through the in-process
    /// DB service Unity gives for IDBVolumeService: VolumeDBAccess over Npgsql.
    /// </summary>
    public class VolumeServiceTests
    {
        [Fact]
        public void AddFindUpdateDelete_OnPostgreSql()
        {
            IUnityContainer container = DbTestSettings.ServiceContainer();

            using (IDBVolumeService service = container.Resolve<IDBVolumeService>())
            {
                var volume = new IpubVolume { VolumeName = "Service volume", PublicationKey = -7 /* no publication has it */, IsLocked = 1, MasterPageType = 2, SortOrder = 1 };
                long? key = service.AddNew(volume);
                Assert.True(key > 0);

                IpubVolume found = service.Find(key.Value);
                Assert.Equal("Service volume", found.VolumeName);
                Assert.Equal(1, service.GetLockStatus(key.Value));

                found.VolumeName = "Renamed volume";
                Assert.Equal(1, service.Update(found));
                Assert.Equal("Renamed volume", service.Find(key.Value).VolumeName);

                Assert.Equal(1, service.Delete(key.Value));
                Assert.Null(service.Find(key.Value));
            }
        }
    }
}
