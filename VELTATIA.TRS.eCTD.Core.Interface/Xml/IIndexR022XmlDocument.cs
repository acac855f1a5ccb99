/*
 * Describes an index XML document of the R022 kind that carries a document processor and metadata.
 * It writes a leaf element from an agent leaf using a temporary path, with an option to leave PDF
 * binaries out. It works out a leaf's content type within an application. It also fills a
 * dictionary of codes to leaf paths from an eCTD template.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.WCF.DMS.ServiceObjects;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

    public interface IIndexR022XmlDocument : IXmlDocument
    {
        VELTATIA.TRS.eCTD.Core.Interface.Compile.IDocumentProcessor DocumentProcessor { get; }
        IMetaData MetaData { get; }
        void CreateLeafElement(ILeaf leaf, string tmpPath, bool excludePdfBinaries);
        string GetContentType(ILeafObject leaf, IApplicationBase application);
        /// <summary>
        /// The caller supplies the dictionary, which this void method fills in place; isNodeType is
        /// false unless given.
        /// </summary>
        void GetCodeToLeafPath(Dictionary<string, string> codeToLeafPathDict, IEctdTemplate template, bool isNodeType = false);
    }
}
