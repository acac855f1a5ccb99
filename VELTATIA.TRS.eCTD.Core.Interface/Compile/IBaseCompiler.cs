/*
 * Describes a compiler that is itself a submission and holds the regional XML document and the
 * leaves to compile. It builds XML leaf elements from leaves, resolves hrefs for the regional or
 * non-regional case, and records compiled leaves. It answers IsCompiled and IsFinalized by id and
 * prunes non-compiled leaves under a parent element. It also reaches metadata, XML and driver
 * services, imports DMS rendition attributes, merges attribute sets, updates checksums over
 * documents and transforms XML to HTML with an XSLT string.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Xsl;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Enums;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using XmlElement = System.Xml.XmlElement;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
    using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
    using ILeafElement = VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement;
    using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
    using IRegionalXmlDocument = VELTATIA.TRS.eCTD.Core.Interface.Xml.IRegionalXmlDocument;
    using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;

    /// <summary>
    /// ISubmissionBase already extends IDisposable, so listing it again adds no member.
    /// </summary>
    public interface IBaseCompiler : VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase, IDisposable
    {
        IRegionalXmlDocument RegionalXmlDocument { get; set; }
        ILeaf[] Leaves { get; }
        IDocumentProcessor DocumentProcessor { get; }
        string HashName { get; }
        IFolder IchFolder { get; }
        IXmlMetadataRepository GetXmlMetadataRepository();
        IXmlServices CreateXmlService { get; }
        IDriver DriverService { get; }
        void CleanupNonCompiledLeaves(IXmlElement parent);
        XmlNodeList GetTemplateNode(IEctdTemplate template, bool addDefaultNamespace);
        XmlElement[] SelectNodes(XmlElement element, INodeGroup nodeGroup);
        ILeafElement CreateLeafElement(IXmlDocument xmlDocument, ILeaf srcLeaf);
        string GetHRef(bool isRegional, ILeaf leaf);
        /// <summary>
        /// SetLeafCompiled takes a leaf object, while IsCompiled and IsFinalized take a string id.
        /// </summary>
        void SetLeafCompiled(ILeaf leaf);
        void Copy(ILeaf leaf, ILeafElement xmlLeafElement);
        DmsAttributeInfo[] AddRange(IDictionary attributes1, DmsAttributeInfo[] attributes2);
        DmsAttributeInfo[] AddRange(DmsAttributeInfo[] attributes1, DmsAttributeInfo[] attributes2);
        void ImportAttributes(ILeaf leaf, DmsRendition rendition, IFile source);
        bool IsCompiled(string id);
        bool IsFinalized(string id);
        void UpdateChecksum(IDocuments documents);
        /// <summary>
        /// Takes both the input XML and the XSLT as strings and returns a string.
        /// </summary>
        string TransformXMLToHTML(string inputXml, string xsltString);
    }
}
