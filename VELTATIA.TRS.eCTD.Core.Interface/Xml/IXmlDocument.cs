/*
 * Describes a loaded eCTD backbone XML document. It is the base of the index, regional, R022 and
 * ELNEREN document contracts. It wraps a System.Xml document and exposes its root and last child,
 * leaf elements, node extensions, schema, template, settings, submission and DMS file. Beyond
 * Initialize and Load, it finds, imports and removes elements, resolves folders and leaves, checks
 * hrefs and files, and builds leaf elements with a title and a type. Being disposable, it is
 * released by its holder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using DocumentType = VELTATIA.TRS.WCF.DMS.Domain.DocumentType;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.Xml.INodeExtension;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;
using IXmlFolder = VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
    using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

    public interface IXmlDocument : IDisposable
    {
        void Initialize();
        void Load();
        string GetBackboneFile(IConfigurationSettings settings);
        /// <summary>
        /// The second overload takes a default string alongside the settings.
        /// </summary>
        string GetBackboneFile(IConfigurationSettings settings, string defaultValue);
        /// <summary>
        /// compareAttribute is false unless the caller passes it.
        /// </summary>
        XmlNode FindDuplicatedXmlNode(XmlNode newNode, bool compareAttribute = false);
        IXmlFolder GetFolder(IXmlElement element);
        /// <summary>
        /// Maps a core folder to its XML element, with the compile flag chosen by the caller.
        /// </summary>
        IXmlElement SelectElement(global::VELTATIA.TRS.eCTD.Core.Interface.IFolder folder, bool compile);
        void AddXmlMainElement(ISchema schema);
        global::System.Xml.XmlDocument Handle { get; }
        IXmlElement LastChild { get; }
        /// <summary>
        /// LeafElements can be set, so the whole leaf array can be replaced through this contract.
        /// </summary>
        ILeafElement[] LeafElements { get; set; }
        IChecksums Checksums { get; }
        IFile DmsFile { get; set; }
        bool IsRegional { get; }
        string RegionalName { get; }
        IXmlElement DocumentElement { get; }
        string SchemaVersion { get; set; }
        string Type { get; }
        IConfigurationSettings Settings { get; }
        string FileName { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Dms.IFilePath DmsPath { get; }
        INodeExtension[] NodeExtensions { get; }
        ISchema Schema { get; }
        ITemplate Template { get; }
        DocumentType DmsDocumentType { get; set; }
        ISubmissionBase Submission { get; }
        INode Node { get; }
        bool HasLeaf(string href);
        IXmlElement[] GetNoneLeafBackboneElements();
        IXmlElement[] GetInvalidElements();
        void ImportNodes(XmlNodeList nodes);
        ILeaf SelectSingleLeaf(string leafId);
        /// <summary>
        /// Maps a raw System.Xml element to the IXmlElement form used across these contracts.
        /// </summary>
        IXmlElement GetXmlElement(global::System.Xml.XmlElement element);
        bool Contains(IFile file);
        /// <summary>
        /// Leaf building works on a raw System.Xml element. CreateLeafElement makes it, then
        /// AppendTitleElement and SetTypeAttribute take that element to add a title and set its
        /// type attribute.
        /// </summary>
        global::System.Xml.XmlElement CreateLeafElement();
        void AppendTitleElement(global::System.Xml.XmlElement leafElement, string leafTitle);
        void SetTypeAttribute(global::System.Xml.XmlElement leafElement);
        void AddFolder(IXmlFolder folder);
        /// <summary>
        /// A string-keyed dictionary of ELNEREN doc-content elements for this document.
        /// </summary>
        IDictionary<string, IDocContentElement> ElnerenDocContentDictionary { get; }
        void RemoveUnusedElements();
    }
}
