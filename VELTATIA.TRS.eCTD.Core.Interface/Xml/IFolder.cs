/*
 * Describes a folder in a backbone XML document. It knows its schema info, folder type, parent and
 * child folders, its leaves and nested leaves, and its XML element. Leaf edits are offered as
 * insert, append, insert-after, replace, remove and create-delete operations. Open turns an XML
 * element into a folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.Xml.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface IFolder : VELTATIA.TRS.Common.Core.Interface.IFolderNode
    {
        VELTATIA.TRS.Common.Core.Interface.ISchemaInfo SchemaInfo { get; }
        FolderType Type { get; }
        IFolder Parent { get; }
        ILeafElement[] Leaves { get; }
        IFolder[] ChildFolders { get; }
        ILeafElement[] RecursiveLeaves { get; }
        IFolder Open(IXmlElement element);
        ILeafElement SelectLeaf(string id);
        /// <summary>
        /// ReplaceLeaf takes the new leaf first and the leaf it refers to second. InsertLeafAfter
        /// takes any XML element as its anchor, not only a leaf.
        /// </summary>
        void ReplaceLeaf(ILeafElement newLeaf, ILeafElement refLeaf);
        void InsertLeafAfter(ILeafElement newLeaf, IXmlElement refElement);
        void RemoveLeaf(ILeafElement leaf);
        void InsertLeaf(ILeafElement newLeaf);
        void CreateDeleteLeaf(ILeafElement newLeaf, ILeafElement refLeaf, IXmlElement lastElement, bool isCurrent);
        void AppendLeaf(ILeafElement leaf);
        IXmlElement LastElement { get; }
        bool Contained(string[] names);
        IXmlElement XmlElement { get; }
        string Name { get; }
        bool HasAttribute(string name);
    }
}
