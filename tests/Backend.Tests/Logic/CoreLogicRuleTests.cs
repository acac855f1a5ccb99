/*
 * Covers in-memory rules, with no database: metadata fields in template text, ICH naming and
 * length checks on leaf hrefs, splitting a leaf id into keys, and reading a validation profile
 * category from XML. GroupWith here always builds parentless groups, and a test links a parent
 * itself when it needs one.
 */
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.ValidationEngine;
using Xunit;
using Category = VELTATIA.TRS.Common.Core.Logic.ValidationEngine.Category;

namespace Backend.Tests.Logic
{
    /// <summary>
    /// Rules of Common.Core.Logic that the compile and publishing jobs rest on: metadata fields in
    /// templates, leaf href naming, leaf ids, and the rules of a validation profile.
    /// </summary>
    public class CoreLogicRuleTests
    {
        private static NodeGroup GroupWith(params (string Name, string Value)[] metadata)
        {
            var group = new NodeGroup();
            var properties = new MetaDataCollection();
            long order = 1;
            foreach (var (name, value) in metadata)
            {
                var md = new MetaData();
                md.SetProperties(group, name, value, order++);
                properties.Add(md);
            }
            group.Properties = properties;
            return group;
        }

        [Fact]
        public void ReplaceMetadata_FillsFieldsFromTheGroupAndItsParents()
        {
            var parent = GroupWith(("substance", " Aspirin & Co "));
            var child = GroupWith(("manufacturer", "ACME"));
            child.ParentGroup = parent;

            // Fields resolve from the child and then the parent, and values are trimmed: " Aspirin
            // & Co " becomes "Aspirin & Co".
            Assert.Equal("3.2.S Aspirin & Co (ACME)", child.ReplaceMetadata("3.2.S ${substance} (${manufacturer})"));
            // With both flags true, the text is treated as XML and the value is escaped, so &
            // becomes &amp;.
            Assert.Equal("<n substance=\"Aspirin &amp; Co\"/>", child.ReplaceMetadata("<n substance=\"${substance}\"/>", true, true));
        }

        [Fact]
        public void ReplaceMetadata_DropsEmptyAttributesAndMarksOtherMissingFields()
        {
            var group = GroupWith(("product", "Tablets"));

            // In XML mode, an attribute whose field has no value is removed entirely, both name
            // and quotes.
            Assert.Equal("<n product=\"Tablets\"/>", group.ReplaceMetadata("<n product=\"${product}\" dosageform=\"${dosageform}\"/>", true, true));
            // In plain text a field with no value is shown as "[NULL]".
            Assert.Equal("Title [NULL]", group.ReplaceMetadata("Title ${missing}"));
        }

        [Fact]
        public void LeafHref_IchNamingLowercasesAndReplacesInvalidCharacters()
        {
            var leaf = new LeafObject { EnableIchNamingCheck = true };

            // Spaces become hyphens and letters are lowercased, while the underscore, the digit
            // and the folder separator are kept.
            Assert.Equal("m2/cover-letter_2.pdf", leaf.GetNewHref("m2/Cover Letter_2.pdf"));
            Assert.True(leaf.IsValidHref("m2/cover-letter.pdf"));
            Assert.False(leaf.IsValidHref("m2/Cover Letter.pdf"));
            // A 181-character href is rejected.
            Assert.False(leaf.IsValidHref(new string('a', 181)));
            // Passing false turns the ICH check off, so uppercase letters and spaces pass.
            Assert.True(leaf.IsValidHref("m2/Cover Letter.pdf", false));
        }

        [Fact]
        public void LeafId_ParsesSubmissionAndLeafKeys()
        {
            var leaf = new LeafObject();

            // The id splits at the hyphen: the submission key comes first, then the leaf key.
            Assert.True(leaf.Parse("12-345", out long submissionKey, out long leafKey));
            Assert.Equal(12, submissionKey);
            Assert.Equal(345, leafKey);
            // An id without a hyphen is refused.
            Assert.False(leaf.Parse("id12345", out _, out _));
        }

        [Fact]
        public void ProfileCategory_ReadsRulesAndTheirPdfClasses()
        {
            var doc = new XmlDocument();
            doc.LoadXml(@"<category name='Fonts' title='Font checks'>
                <rule name='EmbedFonts' code='F01' severity='Error' severity-id='2'>
                  <description>Fonts must be embedded</description>
                  <class-name value='Font' node-in-range-check='true'><excluded-section>m1</excluded-section></class-name>
                </rule>
                <rule name='Optional' checked='false'><class-name>Image</class-name></rule>
              </category>");

            // The category reads its name and each rule child. Severity and severity-id fill
            // Serverity and ServerityID.
            var category = new Category(doc.DocumentElement);

            Assert.Equal("Fonts", category.Name);
            Assert.Equal(2, category.Rules.Count);
            var rule = (PdfRule)category.Rules[0];
            // A rule with no checked attribute counts as checked.
            Assert.Equal(("F01", "Error", 2, true), (rule.Code, rule.Serverity, rule.ServerityID, rule.Checked));
            Assert.Equal("Fonts must be embedded", rule.Description);
            var font = rule.PdfClassNames.Single();
            // node-in-range-check='true' sets NodeInRangeCheck. The foreign-language check, which
            // has no attribute here, stays false.
            Assert.Equal(("Font", true, false), (font.Value, font.NodeInRangeCheck, font.ForeignLanguageCheck));
            Assert.Equal(new[] { "m1" }, font.ExcludedSections);
            Assert.False(category.Rules[1].Checked);
            // A class name is taken from its value attribute or, as here, from the element's text.
            Assert.Equal(new[] { "Image" }, category.Rules[1].ClassNames);
        }
    }
}
