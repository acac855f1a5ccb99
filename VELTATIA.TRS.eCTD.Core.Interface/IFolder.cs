/*
 * Declares a folder node that wraps a raw IFolderObject handle inside a submission and exposes its
 * parent, subfolders, leaves, node group, XML element and schema info. Leaves are created from
 * leaf elements with a target document type and version, node extensions are created or opened,
 * and folders can be copied to another folder. Select and Match work with byte scores computed
 * against values, a source folder or an XML element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using Agents = VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.INodeExtension;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using ILeafElement = VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement;
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
    using ISchemaInfo = VELTATIA.TRS.Common.Core.Interface.ISchemaInfo;

    public interface IFolder : VELTATIA.TRS.Common.Core.Interface.IFolderNode
    {
        IFolderObject Handle { get; set; }
        Interface.Agents.INodeGroup NodeGroup { get; }
        ILeafObject CreateLeaf(ILeafElement leaf, DocumentType targetDocumentType, NextVersion targetVersion);
        ILeafObject CreateLeaf(ILeafElement leaf, IDirectory submissionFolder, DocumentType targetDocumentType, NextVersion targetVersion);
        IFolder ParentFolder { get; }
        IFolder[] SubFolders { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup CreateNodeExtension(INodeExtension nodeExtension);
        VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup OpenNodeExtension(INodeExtension nodeExtension);
        string TemplateNodeId { get; }
        Interface.Agents.ILeaf[] Leaves { get; }
        void CopyTo(IFolder folder, DocumentType targetDocumentType);
        Interface.Agents.ISubmissionBase Submission { get; set; }
        string Title { get; }
        /// <summary>
        /// offsetSortOrderDic is passed by ref, so the caller's dictionary reference itself can be
        /// replaced, not only its contents.
        /// </summary>
        IFolderObject GetCompatibleNodeFrom(ISubmissionBase submission, ref Dictionary<long, double> offsetSortOrderDic);
        IFolder CreateInstance(IFolderObject rawFolder, ISubmissionBase submission);
        IFolderObject Select(IEnumerable<IFolderObject> folders, IFolderObject source, Interface.IConfigurationSettings settings);
        /// <summary>
        /// compile defaults to false, so a three-argument call passes false.
        /// </summary>
        IFolderObject Select(IConfigurationSettings settings, IEnumerable<IFolderObject> folders, INode node, bool compile = false);
        byte Match(IFolderObject folder, StringDictionary values, IConfigurationSettings settings);
        byte Match(IConfigurationSettings settings, IFolderObject folder, IXmlElement element, bool compile);
        byte Match(IFolderObject folder, IFolderObject source, IConfigurationSettings settings);
        IXmlElement XmlElement { get; }
        ISchemaInfo SchemaInfo { get; }
        string Name { get; }
        Common.Data.Interface.Enums.FolderType Type { get; }
        /// <summary>
        /// Parent returns the common IFolderNode type, while ParentFolder returns this IFolder
        /// type.
        /// </summary>
        VELTATIA.TRS.Common.Core.Interface.IFolderNode Parent { get; }
        bool HasAttribute(string name);
        /// <summary>
        /// This method is generic over T, so any object type grouped in a byte-keyed lookup can be
        /// passed.
        /// </summary>
        IEnumerable<T> GetMaxScoreObjects<T>(ILookup<byte, T> scores);
    }
}
