/*
 * Builds a temporary DMS root holding Submissions/0000/index.xml and writes the File System
 * endpoint and root settings into the test host's configuration. It then registers MEF-composed
 * DMS repositories in Unity next to a licence proxy that refuses everything. Each test takes an
 * IDmsMetaRepository from Meta and drives volumes, folders and files through it. Other tests check
 * errors for an unknown endpoint, a driver that is down, a full disk and an unsupported operation,
 * plus one typed message round trip. Dispose removes the temporary root.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using Unity;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Contract;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Implementation.FileSystem;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Package;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using Xunit;

namespace Backend.Tests.Dms
{
    /// <summary>
    /// The DMS path a job takes here: DmsMetaRepository routes an endpoint to the "File System"
    /// driver repository (composed through MEF), which reaches the in-process driver service.
    /// </summary>
    public class DmsFileSystemTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance keeps each test's root apart, since xUnit creates a new instance
        /// for every test.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "dms-fs-" + Guid.NewGuid());
        private readonly IUnityContainer _container = new UnityContainer();

        public DmsFileSystemTests()
        {
            Directory.CreateDirectory(Path.Combine(_root, "Submissions", "0000"));
            File.WriteAllText(Path.Combine(_root, "Submissions", "0000", "index.xml"), "abc");

            // Saves the settings to the configuration file on disk, then refreshes the section so
            // that later reads through ConfigurationManager.AppSettings see them. Each key is
            // removed before it is added, so only this instance's value remains.
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.AppSettings.Settings.Remove("File System Endpoints");
            config.AppSettings.Settings.Add("File System Endpoints", "File System");
            config.AppSettings.Settings.Remove(FileSystemDmsRepository.RootSetting);
            config.AppSettings.Settings.Add(FileSystemDmsRepository.RootSetting, _root);
            config.Save();
            ConfigurationManager.RefreshSection("appSettings");

            // Every licence call returns the default for its type, such as false, zero or null.
            _container.RegisterInstance<ILicenseService>(DispatchProxy.Create<ILicenseService, RefusingLicence>());
            _container.RegisterType<ICacheFactory, CacheFactory>();
            // Drivers are composed from Backend.dll in the test output directory.
            _container.RegisterDmsRepositories(new ComposeDriverCollection().Compose(new[] { AppContext.BaseDirectory }, "Backend.dll"));
        }

        public void Dispose()
        {
            _container.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void AJobFindsReadsAndStoresFilesThroughTheFileSystemDriver()
        {
            using (var meta = Meta())
            {
                Assert.Contains("File System", meta.DmsDrivers);
                // The root holds one folder, so exactly one volume is expected, named after that
                // folder.
                var volume = meta.Volumes("File System").Single();
                Assert.Equal("Submissions", volume.Name);

                var folder = meta.VolumeGetDmsFolder(volume, "0000");
                var file = meta.FolderGetDmsFileFromPath(folder, "index.xml", "xml");
                // The checksum the driver must report for the three-byte file written in the
                // constructor.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", meta.FileGetChecksum(file, "xml"));

                var local = Path.Combine(_root, "copy.xml");
                meta.FileGetFileWithContentType(file, "xml", local);
                Assert.Equal("abc", File.ReadAllText(local));

                // The backslash-separated path is expected to end up as the nested directory m1 on
                // disk.
                meta.VolumeCreateFolder(volume, @"0000\m1", null);
                Assert.True(Directory.Exists(Path.Combine(_root, "Submissions", "0000", "m1")));
            }
        }

        [Fact]
        public void AFileThatCannotBeWrittenWholeIsAnError()
        {
            // The 100000-byte file is large enough that copying it to a full device fails before
            // it finishes.
            File.WriteAllText(Path.Combine(_root, "Submissions", "0000", "big.xml"), new string('a', 100000));
            using (var meta = Meta())
            {
                var folder = meta.VolumeGetDmsFolder(meta.GetVolume("File System", "Submissions"), "0000");
                var file = meta.FolderGetDmsFileFromPath(folder, "big.xml", "xml");
                // /dev/full: a disk with no room left, so writing the copy fails partway.
                Assert.Throws<IOException>(() => meta.FileGetFileWithContentType(file, "xml", "/dev/full"));
            }
        }

        [Fact]
        public void AnUnknownEndpointOrAnOperationTheDriverLacksIsAnError()
        {
            using (var meta = Meta())
            {
                // An unknown endpoint fails differently depending on the call: Volumes throws
                // KeyNotFoundException, while GetVolume throws ArgumentException.
                Assert.Throws<KeyNotFoundException>(() => meta.Volumes("Documentum"));
                Assert.Throws<ArgumentException>(() => meta.GetVolume("Documentum", "Submissions"));

                var volume = meta.GetVolume("File System", "Submissions");
                Assert.Empty(meta.FolderGetFolders(meta.VolumeGetDmsFolder(volume, "0000")));
                // An operation the driver does not serve comes back as a FaultException carrying a
                // DmsFault, not as a plain exception.
                var fault = Assert.Throws<FaultException<DmsFault>>(() => meta.VolumeGetDocumentTypes(volume));
                Assert.Contains("not served", fault.Detail.DmsMessage);
            }
        }

        [Fact]
        public void EachCallToADriverThatIsDownGetsANewChannelAndKeepsItsError()
        {
            // The test expects this address to be unreachable. GetServiceFactory calls
            // CreateChannel on every use, so each call works on a new channel.
            var channels = new ChannelFactory<IDmsDriverService>(new BasicHttpBinding(), new EndpointAddress("http://127.0.0.1:9/dms"));
            var repository = new FileSystemDmsRepository
            {
                GetDmsRepositoryFactory = () => new FileSystemDmsRepositoryFactory { GetServiceFactory = channels.CreateChannel }
            };

            Assert.Throws<CommunicationException>(() => repository.GetConfigValue("key"));
            // The second call must fail with the same exception type as the first, showing that an
            // earlier failure does not leave a broken channel behind.
            Assert.Throws<CommunicationException>(() => repository.GetConfigValue("key"));
        }

        [Fact]
        public void TheFileSystemDriverKeepsTheNameOccupiedCheck()
        {
            using (var meta = Meta())
            {
                Assert.True(meta.CanSupportAttribute("File System"));
                Assert.False(meta.CanIgnoreCheckNameOccupied("File System"));
            }
        }

        [Fact]
        public void AFileMessageResponseCarriesItsFile()
        {
            // Converts the response to a Message for the "FileGetFile" action and back, so the
            // file must survive being serialised.
            var converter = TypedMessageConverter.Create(typeof(DmsFileMessageResponse), "FileGetFile");
            var sent = converter.ToMessage(new DmsFileMessageResponse(new DmsFile { Name = "index.xml" }));

            Assert.Equal("index.xml", ((DmsFileMessageResponse)converter.FromMessage(sent)).Result.Name);
        }

        private IDmsMetaRepository Meta()
        {
            var meta = _container.Resolve<IDmsMetaRepository>();
            // A logged-on user is set before use. Callers dispose the repository.
            meta.LoggedOnUser = new DmsCredential { UserName = "tester" };
            return meta;
        }

        public class RefusingLicence : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // A value-type result gets its default instance, such as false for a bool.
                // Reference results are null.
                return targetMethod.ReturnType.IsValueType ? Activator.CreateInstance(targetMethod.ReturnType) : null;
            }
        }
    }
}
