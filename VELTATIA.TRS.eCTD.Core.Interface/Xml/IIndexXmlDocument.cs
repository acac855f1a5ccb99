/*
 * Describes the index backbone document: its file name and checksum, the regional document linked
 * to it, removal of empty folders, merging of duplicate nodes, and a check whether a DMS file is
 * in it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common;
using VELTATIA.TRS.Common.Core;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

    public interface IIndexXmlDocument : IXmlDocument
    {
        string FileName { get; }
        /// <summary>
        /// Regional can be set, linking this index document to its regional counterpart.
        /// </summary>
        IRegionalXmlDocument Regional { get; set; }
        string Checksum { get; }
        void RemoveEmptyFolder();
        void MergeDuplicateNodes();
        /// <summary>
        /// Besides the parameterless form, merging can be called with template node ids and a recur
        /// flag.
        /// </summary>
        void MergeDuplicateNodes(string[] templateNodeIds, bool recur);
        bool Contains(IFile file);
    }
}
