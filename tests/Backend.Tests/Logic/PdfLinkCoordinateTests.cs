using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VELTATIA.TRS.Common.PDF.Logic;
using Xunit;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// Link and bookmark actions travel as JSON between the PDF logic and the viewer: pages are
    /// zero-based in memory and one-based in JSON, zoom and coordinates are 1/10000 fixed values
    /// in memory and plain numbers in JSON.
    /// </summary>
    public class PdfLinkCoordinateTests
    {
        [Fact]
        public void ActionInfoWritesOneBasedPagesAndDecimalZoomAndReadsThemBack()
        {
            var info = new ActionInfo { DestPage = 0, Zoom = 12500, ZoomRect = new FixedRect(10000, 7925000, 6120000, Int32.MinValue) };

            var json = JObject.Parse(JsonConvert.SerializeObject(info));
            Assert.Equal(1, (int)json["DestPage"]);
            Assert.Equal(1.25, (double)json["Zoom"]);
            Assert.Equal(792.5, (double)json["ZoomRect"]["Top"]);

            var back = JsonConvert.DeserializeObject<ActionInfo>(json.ToString());
            Assert.Equal(0, back.DestPage);
            Assert.Equal(12500, back.Zoom);
            Assert.Equal(7925000, back.ZoomRect.Top);
            Assert.Equal(Int32.MinValue, back.ZoomRect.Bottom);
        }

        [Fact]
        public void NoPageAndMissingCoordinateMarkersSurviveTheRoundTrip()
        {
            var info = new ActionInfo { ZoomRect = new FixedRect(0, Int32.MaxValue, 0, 0) };

            var back = JsonConvert.DeserializeObject<ActionInfo>(JsonConvert.SerializeObject(info));

            Assert.Equal(-1, back.DestPage);
            Assert.Equal(Int32.MaxValue, back.ZoomRect.Top);
        }

        [Theory]
        [InlineData(10000, 65536)]
        [InlineData(15000, 98304)]
        [InlineData(0, 0)]
        public void FixedAndAsFixedConvertBothWays(int fixedValue, int asFixedValue)
        {
            Assert.Equal(asFixedValue, FixedHelper.FixedToASFixed(fixedValue));
            Assert.Equal(fixedValue, FixedHelper.ASFixedToFixed(asFixedValue));
        }

        [Theory]
        // Inside the target, within half a unit on every side.
        [InlineData(104000, 196000, 196000, 104000, 50, true)]
        // At 100 percent only containment counts.
        [InlineData(50000, 200000, 150000, 100000, 100, false)]
        // No overlap at all.
        [InlineData(300000, 200000, 400000, 100000, 1, false)]
        public void IsIncludedAcceptsContainmentWithinHalfAUnit(int left, int top, int right, int bottom, int percent, bool expected)
        {
            var target = new FixedRect(100000, 200000, 200000, 100000);

            Assert.Equal(expected, FixedRect.IsIncluded(new FixedRect(left, top, right, bottom), target, percent));
        }
    }
}
