/*
 * Checks three things: job options surviving the round trip through their string form, the
 * defaults used when option text is missing or is not XML, and the validation of integration
 * metadata against required and optional names. Everything runs in memory.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Integration.Core.Model;
using VELTATIA.TRS.Job.Logic;
using VELTATIA.TRS.WCF.DMS.Domain;
using Xunit;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// A job carries its options as XML in the job queue row; the job logic reads them back on the
    /// agent side. Integration metadata is checked against required and optional rule names.
    /// </summary>
    public class JobOptionsTests
    {
        [Fact]
        public void OptionsWrittenToTheQueueRowReadBackTheSame()
        {
            var options = new JobOptions { TargetVersion = NextVersion.Minor, ImportAttributes = true };

            // The ToString(false) output is what the queue row holds. Parsing it back must keep
            // both values.
            var back = new JobOptions(options.ToString(false));

            Assert.Equal(NextVersion.Minor, back.TargetVersion);
            Assert.True(back.ImportAttributes);
        }

        [Fact]
        public void AnAbsentTargetVersionMeansNoCheckIn()
        {
            // Options built without text mean no check-in.
            Assert.Equal(NextVersion.NoCheckin, new JobOptions().TargetVersion);
        }

        [Fact]
        public void OptionsThatAreNotXmlFallBackToTheEmptyDocument()
        {
            var options = new JobOptions("not xml");

            // Text that is not XML is replaced by the empty root element with version 2.2, and
            // every flag takes its default.
            Assert.Equal("<eCTDXPress version=\"2.2\"></eCTDXPress>", options.ToString(false));
            Assert.False(options.ImportAttributes);
        }

        [Fact]
        public void MetadataMissingARequiredValueNamesItAndMarksTheBlankEntry()
        {
            var info = new MetaDataGroupAckInfo();
            info.MetaData.Add(new MetaDataAckInfo { MappingName = "Product", Value = "Aspirin" });
            info.MetaData.Add(new MetaDataAckInfo { MappingName = "DosageForm", Value = " " });
            info.MetaData.Add(new MetaDataAckInfo { MappingName = "FolderName", Value = "" });

            // A whitespace-only DosageForm counts as missing, as does DosageStrength, which has no
            // entry. Both are named in the order of the required list.
            var valid = info.Validate(new List<string> { "Product", "DosageForm", "DosageStrength" }, new List<string> { "FolderName" }, "invalid");

            Assert.False(valid);
            Assert.Equal("Missing metadata: [DosageForm, DosageStrength]", info.Error);
            Assert.Equal("invalid", info.MetaData[1].Error);
            // The blank entries get the given error text, including FolderName, even though it is
            // only optional and is not named in the error.
            Assert.Equal("invalid", info.MetaData[2].Error);
        }

        [Fact]
        public void MetadataWithEveryRequiredValueIsValid()
        {
            var info = new MetaDataGroupAckInfo();
            info.MetaData.Add(new MetaDataAckInfo { MappingName = "NovelExcipient", Value = "Lactose" });

            Assert.True(info.Validate(new List<string> { "NovelExcipient" }, new List<string>(), "invalid"));
            // On success Error is an empty string, not null.
            Assert.Equal(string.Empty, info.Error);
        }
    }
}
