/*
 * Exercises the table of contents helpers with no container. StringParser turns a level string
 * into a list of level names, skipping unreadable entries but rejecting bad ranges.
 * AutoNumberLevel produces node numbers, and a Hashtable passed by ref carries the current count
 * of each level from one numberer to another. The number a level gives depends on the order of its
 * GetCurrentNodeNumber and Restart calls. LogicalItemCollection builds items from a list of
 * key-value entries.
 */
using System.Collections;
using System.Linq;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic;
using VELTATIA.TRS.Pub.Region.Core.Base.Logic.Utilities;
using Xunit;

namespace Backend.Tests.Pub
{
    /// <summary>
    /// A table of contents lists the bookmark levels its level string names, and shows the node
    /// numbers the auto numbering gave the nodes.
    /// </summary>
    public class TableOfContentsNumberingTests
    {
        [Fact]
        public void LevelStringGivesEachNamedLevelOnceWithRangesExpanded()
        {
            // 1-3 expands to 1, 2 and 3, the repeated 2 is dropped and the unreadable x is
            // skipped, which gives 1, 2, 3, 5.
            var levels = new StringParser().ParseLevelString("1-3, 2, 5, x");

            Assert.Equal(new[] { "1", "2", "3", "5" }, levels.Cast<string>().ToArray());
        }

        [Fact]
        public void LevelStringWithSpacesAlsoTakesCommaSeparatedLevels()
        {
            var levels = new StringParser().ParseLevelStringWithSpaces("1,3 5");

            Assert.Equal(new[] { "1", "3", "5" }, levels.Cast<string>().ToArray());
        }

        [Theory]
        [InlineData("3-1")]
        [InlineData("1-a")]
        public void LevelStringWithABadRangeIsRejectedWhole(string levels)
        {
            // A reversed range such as 3-1 or a range with a non-number end such as 1-a makes the
            // whole result null, unlike a lone word such as x, which is only skipped.
            Assert.Null(new StringParser().ParseLevelString("1, " + levels));
        }

        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("none")]
        public void LevelStringNamingNoLevelGivesLevelZero(string levels)
        {
            // Null, empty and a word naming no level all yield the single level 0 rather than an
            // empty list.
            Assert.Equal(new[] { "0" }, new StringParser().ParseLevelString(levels).Cast<string>().ToArray());
        }

        [Fact]
        public void AllLevelsAreMarkedAll()
        {
            // Contains rather than Equal: the result for All must hold all, whatever else it
            // lists.
            Assert.Contains("all", new StringParser().ParseLevelString("All").Cast<string>());
        }

        [Fact]
        public void NodeNumbersCountPerLevelAndRestartBelowANewNumber()
        {
            var chapter = new AutoNumberLevel();
            // Initialize1Param is given the level number; the two numberers share the levels
            // table, which is how the section's number starts with the chapter's current count.
            chapter.Initialize1Param(1);
            var section = new AutoNumberLevel();
            section.Initialize1Param(2);
            var levels = new Hashtable();

            // Trace: the chapter gives 1, the section 1.1 and then 1.2, the chapter moves to 2,
            // and after Restart the section counts from the start again under the new chapter
            // number, giving 2.1.
            Assert.Equal("1", chapter.GetCurrentNodeNumber(1, ref levels));
            Assert.Equal("1.1", section.GetCurrentNodeNumber(2, ref levels));
            Assert.Equal("1.2", section.GetCurrentNodeNumber(2, ref levels));
            Assert.Equal("2", chapter.GetCurrentNodeNumber(1, ref levels));
            section.Restart();
            Assert.Equal("2.1", section.GetCurrentNodeNumber(2, ref levels));
        }

        [Fact]
        public void ContinuousLevelKeepsCountingAcrossParents()
        {
            // Format %2 shows this level's count alone; ContinuousNumbering makes Restart keep the
            // count, so the second call gives 2 rather than 1.
            var section = new AutoNumberLevel { Level = 2, FormatString = "%2", ContinuousNumbering = true };
            var levels = new Hashtable();

            section.GetCurrentNodeNumber(2, ref levels);
            section.Restart();

            Assert.Equal("2", section.GetCurrentNodeNumber(2, ref levels));
        }

        [Fact]
        public void AListElementWhoseNameIsNullIsAddedAmongTheOthersUnderItsValue()
        {
            var list = new ArrayList { new DictionaryEntry("Intro", 1), new DictionaryEntry(null, 2), new DictionaryEntry("End", 3) };

            // The entry with a null name gets its value as its text, 2, and keeps its place
            // between the named items.
            var items = new LogicalItemCollection().FromList(list, "Key", "Value", null);

            Assert.Equal(new[] { "Intro", "2", "End" }, items.Cast<LogicalItem>().Select(i => i.ToString()).ToArray());
        }

        [Theory]
        [InlineData(AutoNumberType.Number, 5, 10, "5.15")]
        [InlineData(AutoNumberType.UpperLetter, 1, 26, "A.AA")]
        [InlineData(AutoNumberType.LowerLetter, 25, 1, "y.z")]
        [InlineData(AutoNumberType.RomanNumeral, 4, 5, "IV.IX")]
        [InlineData(AutoNumberType.RomanNumeralUnicode, 4, 5, "\u2163.\u2168")]
        public void StartStepAndStyleShapeTheNumber(AutoNumberType style, int startAt, int incrementBy, string second)
        {
            // The first call gives StartAt and the next adds IncrementBy, written in the chosen
            // style: start 5, step 10 gives 5 then 15; start 1, step 26 gives A then AA (27);
            // start 25, step 1 gives y then z; start 4, step 5 gives IV then IX.
            var level = new AutoNumberLevel { Level = 1, FormatString = "%1", NumberType = style, StartAt = startAt, IncrementBy = incrementBy };
            var levels = new Hashtable();
            var first = level.GetCurrentNodeNumber(1, ref levels);

            Assert.Equal(second, first + "." + level.GetCurrentNodeNumber(1, ref levels));
        }
    }
}
