using System.Diagnostics;
using Unity;
using VELTATIA.TRS.Common.Data.Version;
using VELTATIA.TRS.Common.Package.Logic;
using Xunit;

namespace Backend.Tests.Data
{
    public class PackageAndVersionTests
    {
        private class TestPackage : ClientMefPackage
        {
            public override void FluentUnityRegistration(IUnityContainer container) { }
            public static string ConfigFileOf(System.Type type) => TypeToAppConfigFile(type);
        }

        [Fact]
        public void PackageConfigFileSitsBesideItsAssembly()
        {
            var assembly = typeof(TestPackage).Assembly.Location;
            Assert.Equal(assembly + ".config", TestPackage.ConfigFileOf(typeof(TestPackage)));
            Assert.Equal(System.IO.Path.GetDirectoryName(assembly), new TestPackage().DirectoryPath);
        }

        [Fact]
        public void VersionInfoTakesTheFileNameAndVersionsOfTheLibrary()
        {
            var file = typeof(TrsVersionInfo).Assembly.Location;
            var info = new TrsVersionInfo("host", "5000", "API", FileVersionInfo.GetVersionInfo(file));
            Assert.Equal("Backend.dll", info.FileName);
            Assert.Equal(FileVersionInfo.GetVersionInfo(file).FileVersion, info.FileVersion);
            Assert.Equal("host", info.Server);
        }
    }
}
