/*
 * Lets backbone code read and edit one XML element without working on raw System.Xml nodes.
 * Navigation members (parent, sibling, last child, child elements, parent folder) return
 * IXmlElement wrappers. Attributes, ChildNodes and SelectNodes still hand out raw System.Xml
 * collections. Attribute access comes in two parallel sets, one keyed by a string and one by
 * AttributeName. Tree edits take and return wrappers, and OpenDmsFile reaches from the element to
 * its file in the DMS.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

    /// <summary>
    /// An element of a backbone XML document, seen through its document, its template and the DMS.
    /// As a node it can be matched against the nodes of a template.
    /// </summary>
    public interface IXmlElement : VELTATIA.TRS.eCTD.Core.Interface.Agents.INode
    {
        /// <summary>
        /// Handle and OwnerDocument are the plain System.Xml objects, while Document is the
        /// backbone-level wrapper of the same document.
        /// </summary>
        global::System.Xml.XmlElement Handle { get; }
        IXmlDocument Document { get; }
        global::System.Xml.XmlDocument OwnerDocument { get; }
        IConfigurationSettings Settings { get; }
        int Index { get; }
        XmlAttributeCollection Attributes { get; }
        XmlNodeList ChildNodes { get; }
        IEnumerable<IXmlElement> ChildElements { get; }
        IXmlElement ParentElement { get; }
        IXmlElement NextSibling { get; }
        IXmlElement LastChild { get; }
        IXmlElement ParentFolder { get; }
        bool IsFolder { get; }
        bool IsRegional { get; }
        string RegionName { get; }
        string LeafPath { get; }
        string TemplateNodeId { get; }
        /// <summary>
        /// Tests a given template node id, whereas the TemplateNodeId property only returns this
        /// element's own.
        /// </summary>
        bool HasTemplateNodeId(string templateNodeId);
        bool HasNodeType { get; }
        bool IsTemplateHolder { get; }
        IEnumerable<XmlAttribute> RecursiveAttribute { get; }
        /// <summary>
        /// Operation, Checksum and ChecksumType are the only settable properties; every other
        /// change goes through the attribute and child methods.
        /// </summary>
        Operation Operation { get; set; }
        string Checksum { get; set; }
        string ChecksumType { get; set; }
        DocumentType DmsDocumentType { get; }
        IFile OpenDmsFile();
        string GetAttribute(string name);
        void SetAttribute(string name, string value);
        bool HasAttribute(string name);
        void RemoveAttribute(string name);
        IAttribute GetAttributeNode(string name);
        /// <summary>
        /// These AttributeName overloads mirror the string-name overloads above member for member.
        /// </summary>
        string GetAttribute(AttributeName name);
        void SetAttribute(AttributeName name, string value);
        bool HasAttribute(AttributeName name);
        IAttribute GetAttributeNode(AttributeName name);
        void RemoveAttribute(AttributeName name);
        string GetTextValue(string name);
        string[] GetTextValues(string xpath);
        IXmlElement[] GetNoneLeafBackboneElements();
        IXmlElement[] GetInvalidElements();
        /// <summary>
        /// SelectNodes returns the raw node list, SelectElements wraps each match, and
        /// SelectSingleElement returns one wrapped match.
        /// </summary>
        XmlNodeList SelectNodes(string xpath);
        IEnumerable<IXmlElement> SelectElements(string xpath);
        IXmlElement SelectSingleElement(string xpath);
        IEnumerable<IXmlElement> SelectNodeExtensions(string title);
        /// <summary>
        /// Shaped after the XmlNode methods of the same names, but each takes and returns
        /// IXmlElement wrappers instead of raw nodes.
        /// </summary>
        IXmlElement AppendChild(IXmlElement newChild);
        IXmlElement PrependChild(IXmlElement newChild);
        IXmlElement InsertAfter(IXmlElement newChild, IXmlElement refChild);
        IXmlElement InsertBefore(IXmlElement newChild, IXmlElement refChild);
        IXmlElement RemoveChild(IXmlElement oldChild);
        IXmlElement ReplaceChild(IXmlElement newChild, IXmlElement oldChild);
        void RemoveEmptyFolder();
    }
}
