/*
 * Publication options are round-tripped through XML text. One instance is filled in, GetOptionsXml
 * writes it out, a fresh instance loads that text through InitializeOptions, and the values are
 * compared. The second test feeds hand-written XML to show what happens to text that cannot be
 * read, and to null.
 */
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using Xunit;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// A publication's options are stored as XML in its row and read back when it is opened or
    /// listed.
    /// </summary>
    public class PubOptionsTests
    {
        private static PubOptions Create()
        {
            // Unity can only build PubOptions with its module range dependencies because
            // IModuleRange is mapped to ModuleRange here, since an unmapped interface cannot be
            // constructed.
            var container = new UnityContainer();
            container.RegisterType<IModuleRange, ModuleRange>();
            return container.Resolve<PubOptions>();
        }

        [Fact]
        public void OptionsWrittenAsXml_AreReadBackWithTheirValuesListsAndModuleRanges()
        {
            PubOptions options = Create();
            options.Region = "EU";
            options.DTDVersion = "3.0.4";
            options.OutputType = OutputType.Hybrid;
            options.BookmarkOptions = BookmarkOptions.Both;
            options.Threshold = 7;
            options.AutoCreateTOC = true;
            options.TablePDFProperties["Title"] = "{PN}";
            ((ModuleRangeCollection)options.ModuleRanges).GetModuleRange(3).UseAll = true;

            PubOptions read = Create();
            read.InitializeOptions(options.GetOptionsXml());

            Assert.Equal("EU", read.Region);
            Assert.Equal("3.0.4", read.DTDVersion);
            Assert.Equal(OutputType.Hybrid, read.OutputType);
            Assert.Equal(7, read.Threshold);
            Assert.True(read.AutoCreateTOC);
            Assert.Equal("{PN}", read.GetPropertyList(PropertyType.PDF)["Title"]);
            Assert.True(((ModuleRangeCollection)read.ModuleRanges).GetModuleRange(3).UseAll);
            // Range 2 was never set on the source, yet after the round trip it reports modules
            // 2,3,4,5.
            Assert.Equal("2,3,4,5", ((ModuleRangeCollection)read.ModuleRanges).GetModuleRange(2).GetUseModules());
        }

        [Fact]
        public void AnUnreadableOption_KeepsItsValue_AndEmptyTextChangesNothing()
        {
            PubOptions read = Create();
            read.Threshold = 4;
            // "many" is not a number, so Threshold keeps its earlier 4, while the Region element
            // after it is still read as US.
            read.InitializeOptions("<PubOptions><Threshold>many</Threshold><Region>US</Region></PubOptions>");
            Assert.Equal(4, read.Threshold);
            Assert.Equal("US", read.Region);

            // Null text leaves every option as it was.
            read.InitializeOptions(null);
            Assert.Equal("US", read.Region);
        }
    }
}
