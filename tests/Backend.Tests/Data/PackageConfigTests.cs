/*
 * Checks that a package's config file path is its assembly path plus ".config" and that
 * DirectoryPath is that assembly's folder.
 */
using Unity;
using VELTATIA.TRS.Common.Package.Logic;
using Xunit;

namespace Backend.Tests.Data
{
    public class PackageConfigTests
    {
        /// <summary>
        /// The empty registration makes the package concrete, and ConfigFileOf exposes the
        /// protected TypeToAppConfigFile to the test.
        /// </summary>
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
    }
}
