using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects.Variables.VariableDefinitions;
using Xunit;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// The range variables (volume numbers, node names and titles) join their first and last value
    /// with the variable's own separator unless the format string gives a Join value.
    /// </summary>
    public class VolumeRangeJoinTests
    {
        [Fact]
        public void ARangeIsJoinedWithTheVariablesSeparator()
        {
            Assert.Equal("4 to 9", new JoinVariableDefinition().Join(new Hashtable(), " to ", "4", "9"));
        }

        [Fact]
        public void AJoinValueInTheFormatReplacesTheSeparator()
        {
            var matchValues = new Hashtable { { "Join", "-" } };

            Assert.Equal("4-9", new JoinVariableDefinition().Join(matchValues, " to ", "4", "9"));
        }

        [Fact]
        public void AMissingEndOfTheRangeLeavesTheSeparator()
        {
            Assert.Equal("Part A - ", new JoinVariableDefinition().Join(new Hashtable(), " - ", "Part A", null));
        }
    }
}
