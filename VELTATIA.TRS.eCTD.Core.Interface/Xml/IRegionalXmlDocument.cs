/*
 * Describes the regional backbone document, combining the XML document contract with the agent
 * regional contract. It reads attributes by XPath and name, lists related sequences, and exposes
 * the server region and language. It tells whether a DMS file is contained and whether an admin
 * node exists, and imports a node from another document. It also answers which regions and schema
 * versions are supported and which backbone file applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Schema;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;

    public interface IRegionalXmlDocument : IXmlDocument, VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional
    {
        bool IsRegional { get; }
        IAttribute GetAttribute(string xPath, AttributeName name);
        global::System.Collections.CollectionBase RelatedSequences { get; }
        Common.Region.Core.Base.Interface.IServerRegionDtd ServerRegion { get; }
        void CleanUp();
        string Language { get; set; }
        bool Contains(IFile file);
        /// <summary>
        /// Settings and regional name are passed in, so a region other than this document's own can
        /// be asked about. The second overload adds defaultValue.
        /// </summary>
        bool GetRegionSupported(IConfigurationSettings settings, string regionalName, string schemaVersion);
        bool GetRegionSupported(IConfigurationSettings settings, string regionalName, string schemaVersion, bool defaultValue);
        string GetBackboneFile(IConfigurationSettings settings, string regionalName);
        bool HasAdminNode { get; }
        /// <summary>
        /// Takes a raw System.Xml node rather than the wrapped IXmlElement used elsewhere in these
        /// contracts.
        /// </summary>
        void ImportRegionalNode(global::System.Xml.XmlNode node);
        /// <summary>
        /// Declared with new, hiding an inherited RegionalName such as the one on IXmlDocument.
        /// Both are string, so an implementation can serve them with one property.
        /// </summary>
        new string RegionalName { get; }
    }
}
