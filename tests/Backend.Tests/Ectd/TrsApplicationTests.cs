/*
 * Tests how TrsApplication finds a region's package and its version from the DTD infos it is
 * given. ApplicationWithEuPackage registers one package as a child container under its full name
 * in the root container, then adds two infos for the same region in different case, and only the
 * first has a registered container. Package lookups ignore case in the region name but need the
 * exact DTD version, and a version can be found from either the DTD version or the schema version.
 */
using System;
using System.Linq;
using Unity;
using Unity.Lifetime;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Package.Logic;
using VELTATIA.TRS.Common.Win.Interface;
using Xunit;

namespace Backend.Tests.Ectd
{
    public class TrsApplicationTests
    {
        /// <summary>
        /// Package registers nothing; tests use it only for reference equality.
        /// </summary>
        private class Package : ClientMefPackage
        {
            public override void FluentUnityRegistration(IUnityContainer container) { }
        }

        /// <summary>
        /// RegionInfo only holds the values the test sets.
        /// </summary>
        private class RegionInfo : IRegionDTDInfo
        {
            public string RegionName { get; set; }
            public string RegionDescription { get; set; }
            public string RegionDTDVersion { get; set; }
            public string FullName { get; set; }
            public string DTDSchemaVersion { get; set; }
            public string DTDSchemaChecksum { get; set; }
            public int GuidanceNumber { get; set; }
            public bool DefaultDTDRegion { get; set; }
            public bool IsOutdatedDTD { get; set; }
        }

        // Registered as RegisterAllRegionDTD does: a child container under the package's full
        // name, holding the package under the same name.
        private static (TrsApplication, Package) ApplicationWithEuPackage()
        {
            IUnityContainer root = new UnityContainer();
            var package = new Package();
            const string fullName = "Eu.V3_1.ClientMefPackage";
            var child = root.CreateChildContainer();
            root.RegisterInstance(fullName, child, new ContainerControlledLifetimeManager());
            child.RegisterInstance<IClientMefPackage>(fullName, package, new ContainerControlledLifetimeManager());

            var application = new TrsApplication(root);
            // The second info names a full name with no registered container, so no package can be
            // found for it.
            application.AddDtdInfos(new IRegionDTDInfo[]
            {
                new RegionInfo { RegionName = "EU", RegionDTDVersion = "3.1", DTDSchemaVersion = "3.0", FullName = fullName },
                new RegionInfo { RegionName = "eu", RegionDTDVersion = "2.0", DTDSchemaVersion = "2.0", FullName = "Eu.V2.Missing" }
            }, null, null);
            return (application, package);
        }

        [Fact]
        public void RegionPackageIsFoundByRegionWithoutCaseAndExactVersion()
        {
            var (application, package) = ApplicationWithEuPackage();

            // The region name is matched ignoring case, but the version must equal
            // RegionDTDVersion exactly; for 2.0 the info exists but its container does not, so the
            // answer is null.
            Assert.Same(package, application.FindRegionMefPackage("eu", "3.1"));
            Assert.Null(application.FindRegionMefPackage("EU", "3.2"));
            Assert.Null(application.FindRegionMefPackage("EU", "2.0"));
            // EU and eu count as one region, listed once in the spelling of the first info.
            Assert.Equal(new[] { "EU" }, application.Regions.ToArray());
        }

        [Fact]
        public void RegionVersionIsFoundFromDtdOrSchemaVersion()
        {
            var (application, _) = ApplicationWithEuPackage();

            // Both RegionDTDVersion 3.1 and DTDSchemaVersion 3.0 lead to 3.1, and a version
            // matching neither throws ArgumentException.
            Assert.Equal("3.1", application.FindRegionVersion("EU", "3.1"));
            Assert.Equal("3.1", application.FindRegionVersion("EU", "3.0"));
            Assert.Throws<ArgumentException>(() => application.FindRegionVersion("EU", "9.9"));
        }
    }
}
