/*
 * Composes plug-ins exported by attribute from assemblies on disk. ComposeValidationLocator scans
 * this test assembly, where the nested FileSizeRule is exported with its metadata.
 * ComposeRegionDTDLocator scans the assembly holding ValidationMefPackage for region packages and
 * their region and version metadata. The last case lets the Europe package register its types in a
 * child Unity container, builds the package up from it and reads the region DTD it received.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Validation.Package.Logic;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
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
            // The location of the assembly that defines ValidationMefPackage gives both the folder
            // to scan and the file name pattern.
            string program = typeof(ValidationMefPackage).Assembly.Location;
            return new ComposeRegionDTDLocator().Compose(new RegionDTDLocator(),
                new List<string> { Path.GetDirectoryName(program) }, Path.GetFileName(program));
        }

        /// <summary>
        /// Exported with the file size check name, region eu and version 3.1.1, which the next case
        /// reads back; an empty IValidation is enough for the locator to find and create it.
        /// </summary>
        [ExportMetadata("FRS-1", Names.CheckFileSize, "eu", "3.1.1")]
        public class FileSizeRule : IValidation
        {
        }

        [Fact]
        public void AValidationExportedWithItsMetadataIsFound()
        {
            string tests = typeof(FileSizeRule).Assembly.Location;
            var locator = new ComposeValidationLocator().Compose(
                new List<string> { Path.GetDirectoryName(tests) }, Path.GetFileName(tests));

            // Single requires this to be the one validation the test assembly exports.
            var rule = Assert.Single(locator.AllValidations);
            Assert.Equal("eu", rule.Metadata.Region);
            Assert.IsType<FileSizeRule>(rule.Value);
        }

        [Fact]
        public void EuropeAndUnitedStatesPackagesAreExportedWithRegionAndVersion()
        {
            var exports = ComposeFromProgram().AllRegionDTDsMetadata
                .Select(e => e.Metadata.Region + " " + e.Metadata.Version).OrderBy(x => x).ToArray();

            // Sorting makes the comparison independent of discovery order.
            Assert.Equal(new[] { "eu 3.1.1", "us 2.01" }, exports);
        }

        [Fact]
        public void PackageGetsItsRegionDtdFromItsOwnContainer()
        {
            IValClientMefPackage eu = ComposeFromProgram().AllRegionDTDs
                .Select(e => e.Value).Single(p => p.GetType().Namespace.Contains("Europe"));
            IUnityContainer root = new UnityContainer();
            var child = root.CreateChildContainer();

            // The package registers its own types in the child container, and BuildUp then fills
            // the package's properties, EctdRegionDtd among them, from that same container.
            eu.FluentUnityRegistration(child);
            child.BuildUp(eu.GetType(), eu);

            Assert.Equal("eu", eu.EctdRegionDtd.Name);
            Assert.Equal("3.1.1", eu.EctdRegionDtd.RegionDTDVersion);
            Assert.Equal("3.1", eu.EctdRegionDtd.DTDSchemaVersion);
            Assert.True(eu.EctdRegionDtd.IsDowngrading("3.2"));
            Assert.False(eu.EctdRegionDtd.IsDowngrading("3.1.1"));
        }
    }
}
