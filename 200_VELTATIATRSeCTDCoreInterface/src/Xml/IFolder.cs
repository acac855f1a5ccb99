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
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    public interface IFolder
    {
        VELTATIA.TRS.Common.Core.Interface.ISchemaInfo SchemaInfo { get; }
        FolderType Type { get; }
        IFolder Parent { get; }
        ILeafElement[] Leaves { get; }
        IFolder[] ChildFolders { get; }
        ILeafElement[] RecursiveLeaves { get; }
        IFolder Open(IXmlElement element);
        ILeafElement SelectLeaf(string id);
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
        IFolderObject Handle { get; set; }
    }
}
