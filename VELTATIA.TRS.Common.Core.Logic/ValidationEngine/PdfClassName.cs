namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Xml;
    using Common.Core.Interface.ValidationEngine;
    #endregion

    /// <summary>
    /// A PDF class a rule checks (a "class-name" element), with the checks it switches on and the
    /// sections and document types it leaves out.
    /// </summary>
    public class PdfClassName : IPdfClassName
    {
        public PdfClassName()
        {
            ExcludedSections = new List<string>();
            ExcludedDocumentTypes = new List<string>();
        }

        /// <summary>
        /// Reads the element: its value (a "value" attribute or the element's own text), the
        /// foreign-language, node-in-range and application-form check flags and the
        /// "excluded-section" and "excluded-document-type" children.
        /// </summary>
        public PdfClassName(XmlNode node)
        {
            string value = XmlFunctions.GetTextAttributeValue(node, "value");
            Value = string.IsNullOrEmpty(value) ? OwnText(node) : value;
            ForeignLanguageCheck = XmlFunctions.GetBooleanAttributeValue(node, "foreign-language-check");
            NodeInRangeCheck = XmlFunctions.GetBooleanAttributeValue(node, "node-in-range-check");
            ApplicationFormCheck = XmlFunctions.GetBooleanAttributeValue(node, "application-form-check");
            ExcludedSections = PdfRule.ReadValues(node, "excluded-section");
            ExcludedDocumentTypes = PdfRule.ReadValues(node, "excluded-document-type");
        }

        /// <summary>The text directly inside the element, without that of its child elements.</summary>
        private static string OwnText(XmlNode node)
        {
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.NodeType == XmlNodeType.Text || child.NodeType == XmlNodeType.CDATA)
                    text.Append(child.Value);
            }
            return text.ToString().Trim();
        }

        public bool ForeignLanguageCheck { get; set; }

        public bool NodeInRangeCheck { get; set; }

        public bool ApplicationFormCheck { get; set; }

        public IList<string> ExcludedSections { get; set; }

        public IList<string> ExcludedDocumentTypes { get; set; }

        public string Value { get; set; }
    }
}
