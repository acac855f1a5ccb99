/*
 * Loads an embedded eCTD XML template from resources and merges a regional module subtree into an
 * eCTD document. GetXMLDocument asks the virtual GetXMLFileName for the resource name to search
 * for. ChangeNodeByRegional rewrites leaf hrefs so they resolve from the eCTD document's location,
 * then swaps the regional subtree in for the old node. The other virtual steps pass their input
 * through or return a constant. An overriding class can replace any single step.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Import
{
    /// <summary>
    ///     eCTD 格式XML的导入处理类
    /// </summary>
    public partial class ImportEctdLogic : IImportEctdLogic
    {
        /// <summary>
        /// 获取ectd head的Country language属性值
        /// </summary>
        /// <param name="ectdNode">ectd节点</param>
        /// <param name="ectdAttr">ectd节点的name属性</param>
        /// <param name="title">ectd标题</param>
        /// <returns></returns>
        public virtual string GetCountryLang(XmlNode ectdNode, XmlAttribute ectdAttr, string title)
        {
            return ectdAttr.Value;
        }

        /// <summary>
        /// 获取各地域的编码本地化后的文本
        /// </summary>
        /// <param name="metaDataType">区分不同元数据的类型（如Product、Manufacturer、Dosage Form、Route等）</param>
        /// <param name="code">与该元数据对应的编码</param>
        /// <returns></returns>
        public virtual string GetRegionalMetaDescriptionByCode(string metaDataType, string code)
        {
            return code;
        }

        /// <summary>
        /// 获取地域节点和核心节点整合后的XML
        /// </summary>
        /// <param name="regionalDoc">地域XML</param>
        /// <returns></returns>
        public virtual XmlDocument ReconciliationRegionalNodes(XmlDocument regionalDoc)
        {
            return null;
        }

        /// <summary>
        /// Name of the embedded eCTD XML template; regional logic overrides it with its own file.
        /// </summary>
        public virtual string GetXMLFileName()
        {
            return "index.xml";
        }

        /// <summary>
        /// 获取XML文件
        /// </summary>
        /// <returns></returns>
        public virtual XmlDocument GetXMLDocument()
        {
            // GetType() gives the runtime type, so a derived class in another assembly searches
            // its own manifest resources, not this assembly's.
            var asm = GetType().Assembly;
            var reses = asm.GetManifestResourceNames();
            var xmlFileName = GetXMLFileName();
            // The match is an ordinal substring test, not an exact name, so
            // "Any.Namespace.index.xml" matches "index.xml". When several names match, the first
            // in GetManifestResourceNames order wins.
            var stream =
                reses.Where(str => str.IndexOf(xmlFileName, StringComparison.Ordinal) != -1)
                    .Select(str => asm.GetManifestResourceStream(str)).FirstOrDefault();
            // A missing resource gives null rather than an exception, so callers must check for
            // null.
            if (stream == null) return null;

            var doc = new XmlDocument();
            doc.Load(stream);
            return doc;
        }
        /// <summary>
        /// Rewrites xlink:href on leaf elements, then replaces m1Node with a deep copy of
        /// copyRegNode imported into ectdDoc. The XPath starts with "//", so it searches the whole
        /// owner document of copyRegNode, not only that subtree.
        /// </summary>
        public virtual void ChangeNodeByRegional(XmlNode m1Node, XmlDocument regionalDoc, XmlNode copyRegNode, XmlDocument ectdDoc, string regSubDir, string targetNS)
        {
            XmlNodeList leafNodes = null;
            if (regionalDoc != null)
            {
                // An XPath 1.0 name without a prefix matches only elements in no namespace. When
                // the regional root has a namespace and targetNS is given, "ns" is bound to
                // targetNS; otherwise plain //leaf is used.
                if (!string.IsNullOrEmpty(regionalDoc.DocumentElement?.NamespaceURI) && !string.IsNullOrEmpty(targetNS))
                {
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(regionalDoc.NameTable);
                    nsmgr.AddNamespace("ns", targetNS);
                    leafNodes = copyRegNode.SelectNodes(@"//ns:leaf", nsmgr);
                }
                else
                {
                    leafNodes = copyRegNode.SelectNodes(@"//leaf");
                }
            }
            // When regionalDoc is null no hrefs change, but the node replacement below still runs.
            if (leafNodes != null)
            {
                foreach (XmlNode leafNode in leafNodes)
                {
                    if (leafNode.Attributes["xlink:href"] == null) continue;
                    var href = leafNode.Attributes["xlink:href"].Value;
                    if (StringHelper.IsNullOrEmpty(href, true))
                        continue;
                    // The prefix check ignores case, so an href already under regSubDir is left
                    // alone and a second run does not prefix it twice.
                    if (href.ToLower().StartsWith(regSubDir.ToLower())) continue;
                    // Example with regSubDir "m1/eu": "../../m2/x.pdf" becomes "m2/x.pdf", "a.pdf"
                    // becomes "m1/eu/a.pdf", and "M1/EU/a.pdf" stays unchanged.
                    if (href.StartsWith("../../"))
                    {
                        leafNode.Attributes["xlink:href"].Value = href.Substring("../../".Length);
                    }
                    else
                    {
                        leafNode.Attributes["xlink:href"].Value = regSubDir + "/" + href;
                    }
                }
            }

            // A detached m1Node is left as is. ImportNode is needed because XmlDocument refuses to
            // insert a node owned by another document, and ReplaceChild keeps the original
            // position.
            if (m1Node.ParentNode != null)
                m1Node.ParentNode.ReplaceChild(ectdDoc.ImportNode(copyRegNode, true), m1Node);
        }

        public virtual string GetHrefByregional(string href)
        {
            return href;
        }
    }
}
