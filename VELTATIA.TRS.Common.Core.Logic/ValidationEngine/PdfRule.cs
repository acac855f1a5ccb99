namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;
    using Common.Core.Interface.ValidationEngine;
    #endregion

    /// <summary>
    /// A rule of a validation profile (a "rule" element) with the PDF classes it checks.
    /// </summary>
    public class PdfRule : IRule
    {
        public PdfRule()
        {
            ClassNames = new List<string>();
            PdfClassNames = new List<PdfClassName>();
        }

        /// <summary>
        /// Reads the rule element: name, code, checked, severity and its severity id, description
        /// (each an attribute or a child element) and its "class-name" elements.
        /// </summary>
        public PdfRule(XmlNode node)
            : this()
        {
            Name = ReadValue(node, "name");
            Code = ReadValue(node, "code");
            bool isChecked;
            Checked = !bool.TryParse(ReadValue(node, "checked"), out isChecked) || isChecked;
            Serverity = ReadValue(node, "severity");
            int severityId;
            int.TryParse(ReadValue(node, "severity-id"), out severityId);
            ServerityID = severityId;
            Description = ReadValue(node, "description");
            foreach (XmlNode classNode in node.SelectNodes("class-name|class-names/class-name"))
            {
                PdfClassName pdfClassName = new PdfClassName(classNode);
                PdfClassNames.Add(pdfClassName);
                ClassNames.Add(pdfClassName.Value);
            }
        }

        public string Name { get; set; }

        public string Code { get; set; }

        public bool Checked { get; set; }

        public string Serverity { get; set; }

        public int ServerityID { get; set; }

        public string Description { get; set; }

        public IList<string> ClassNames { get; set; }

        public IList<PdfClassName> PdfClassNames { get; set; }

        /// <summary>
        /// The attribute of that name, else the text of the child element; empty when neither is there.
        /// </summary>
        internal static string ReadValue(XmlNode node, string name)
        {
            string value = XmlFunctions.GetTextAttributeValue(node, name);
            return string.IsNullOrEmpty(value) ? XmlFunctions.GetTextNodeValue(node, name) : value;
        }

        internal static IList<string> ReadValues(XmlNode node, string name)
        {
            return node.SelectNodes(name).Cast<XmlNode>().Select(n => n.InnerText).ToList();
        }
    }
}
