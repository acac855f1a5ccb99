namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Xml;
    using Common.Core.Interface.ValidationEngine;
    #endregion

    /// <summary>
    /// A category of a validation profile (a "category" element) with its rules.
    /// </summary>
    public class Category : ICategory
    {
        public Category()
        {
            Rules = new List<IRule>();
        }

        /// <summary>
        /// Reads the category element: its name and title (attribute or child element) and its
        /// "rule" elements, read as PDF rules.
        /// </summary>
        public Category(XmlNode node)
            : this()
        {
            Name = PdfRule.ReadValue(node, "name");
            Title = PdfRule.ReadValue(node, "title");
            XmlNodeList ruleNodes = node.SelectNodes("rule|rules/rule");
            foreach (XmlNode ruleNode in ruleNodes)
            {
                Rules.Add(new PdfRule(ruleNode));
            }
        }

        public string Name { get; set; }

        public string Title { get; set; }

        public IList<IRule> Rules { get; set; }
    }
}
