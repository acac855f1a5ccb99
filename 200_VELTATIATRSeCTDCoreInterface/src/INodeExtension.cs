using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Newtonsoft.Json;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.FirstDoc.Services;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Cryptography;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Validation.Core.Interface;
using IDirectory = VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using ILeafElement = VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement;
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

    public interface INodeExtension : IFolder
    {
        double SortOrder { get; }
        string Title { get; }
        string FolderName { get; }
        INode Parent { get; }
        bool IsRegional { get; }
        ILeafObject CreateLeaf(ILeafElement leaf, DocumentType targetDocumentType, NextVersion targetVersion);
        ILeafObject CreateLeaf(ILeafElement leaf, IDirectory submissionFolder, DocumentType targetDocumentType, NextVersion targetVersion);
        string GetMetadataValue(string name);
        IFolderObject GetCompatibleNodeFrom(ISubmissionBase submission, ref Dictionary<long, double> offsetSortOrderDic);
        VELTATIA.TRS.Common.Core.Interface.INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param, double sortOrder = -1);
        double GetMaxSortOrder(IFolderObject folder);
        void SetEAEUProperties(ILeafObject leafObject, ILeafElement leaf);
    }
}
