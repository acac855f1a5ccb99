/*
 * The region validation packages exported by the program's own assembly are composed here. The
 * tests check their export metadata, and what a package injects into itself once it has registered
 * its types in a Unity child container.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using VELTATIA.TRS.Validation.Region.Core.Base;
using VELTATIA.TRS.Validation.Region.Core.Interface;
using Xunit;

namespace Backend.Tests.Validation
{
    public class RegionValidationPackageTests
    {
        // The packages are exported from the program's own assembly, so the plug-in folder is
        // the folder of that assembly and the pattern its file name.
        private static RegionDTDLocator ComposeFromProgram()
        {
            string program = typeof(ValidationMefPackage).Assembly.Location;
            return new ComposeRegionDTDLocator().Compose(new RegionDTDLocator(),
                new List<string> { Path.GetDirectoryName(program) }, Path.GetFileName(program));
        }

        [Fact]
        public void EuropeAndUnitedStatesPackagesAreExportedWithRegionAndVersion()
        {
            var exports = ComposeFromProgram().AllRegionDTDsMetadata
                .Select(e => e.Metadata.Region + " " + e.Metadata.Version).OrderBy(x => x).ToArray();

            // Each export's region and version are joined and then sorted, so the order of
            // discovery does not matter.
            Assert.Equal(new[] { "eu 3.1.1", "us 2.01" }, exports);
        }

        [Fact]
        public void PackageGetsItsRegionDtdFromItsOwnContainer()
        {
            IValClientMefPackage eu = ComposeFromProgram().AllRegionDTDs
                .Select(e => e.Value).Single(p => p.GetType().Namespace.Contains("Europe"));
            IUnityContainer root = new UnityContainer();
            var child = root.CreateChildContainer();

            // The package registers its own types in the child container, and BuildUp then sets
            // its properties from them, EctdRegionDtd among them.
            eu.FluentUnityRegistration(child);
            child.BuildUp(eu.GetType(), eu);

            Assert.Equal("eu", eu.EctdRegionDtd.Name);
            Assert.Equal("3.1.1", eu.EctdRegionDtd.RegionDTDVersion);
            Assert.Equal("3.1", eu.EctdRegionDtd.DTDSchemaVersion);
            // For this package 3.2 counts as a downgrade, while its own region version 3.1.1 does
            // not.
            Assert.True(eu.EctdRegionDtd.IsDowngrading("3.2"));
            Assert.False(eu.EctdRegionDtd.IsDowngrading("3.1.1"));
        }
    }
}
