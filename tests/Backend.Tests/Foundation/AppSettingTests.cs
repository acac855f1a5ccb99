/*
 * Tests AppSetting, whose typed values are static and filled by Initialize from a
 * NameValueCollection, with defaults where a value is missing or cannot be parsed. ValAppSetting
 * reads from whatever section has been assigned to it and answers nothing until one has.
 */
using System.Collections.Specialized;
using VELTATIA.TRS.Common.Configuration;
using Xunit;
using AppSetting = VELTATIA.TRS.Common.Configuration.AppSetting.AppSetting;

namespace Backend.Tests.Foundation
{
    public class AppSettingTests
    {
        [Fact]
        public void AppendedSettingsAreReadAndMissingOnesFallBackToDefaults()
        {
            // The values are static and shared by every test in the process, so this read sees the
            // default only if nothing set the key before.
            Assert.Equal(60, AppSetting.TrsDbCommandTimeout);

            // The page size value cannot be parsed, so LinkDBAccessPageSize keeps its default of
            // 1000, and Tokens:SessionIdleTime gives 35 as a double.
            new AppSetting().Initialize(new NameValueCollection
            {
                { "Tokens:SessionIdleTime", "35" },
                { "LinkDBAccess.PageSize", "not a number" },
                { "Foundation.Test.Key", "value" }
            });

            Assert.Equal(35d, AppSetting.SessionIdleTime);
            Assert.Equal(1000, AppSetting.LinkDBAccessPageSize);
            // A new AppSetting instance sees the key the earlier instance added, so the values
            // live in shared state rather than per instance.
            Assert.Equal("value", new AppSetting()["Foundation.Test.Key"]);
            Assert.True(new AppSetting().Contains("Foundation.Test.Key"));
            Assert.False(new AppSetting().Contains("Foundation.Test.Missing"));
        }

        [Fact]
        public void ValAppSettingAnswersNothingWithoutASection()
        {
            var settings = new ValAppSetting();
            // Without a section, GetValue gives null and Contains gives false instead of throwing.
            Assert.Null(settings.GetValue("any"));
            Assert.False(settings.Contains("any"));

            settings.AppSettingSection = new NameValueCollection { { "Val.Key", "1" } };
            Assert.Equal("1", settings.GetValue("Val.Key"));
            Assert.True(settings.Contains("Val.Key"));
        }
    }
}
