/*
 * Describes a submission: its id, name, sequence number, XML form, region, template and schemas,
 * and its links to the previous submission, an auxiliary submission and its application. It maps
 * leaf ids to leaf object ids and leaf objects, and validates itself against a logger. New
 * instances come from Create and Open, which take the owning application, the core submission
 * handle and the XML submission. The namespace aliases separate same-named interfaces from the
 * eCTD, common core, data, DMS and regional namespaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AgentInterface = VELTATIA.TRS.eCTD.Core.Interface.Agents;
using CommonCoreInterface = VELTATIA.TRS.Common.Core.Interface;
using DataInterface = VELTATIA.TRS.Common.Data.Interface;
using DmsInterface = VELTATIA.TRS.eCTD.Core.Interface.Dms;
using Interface = VELTATIA.TRS.eCTD.Core.Interface;
using RegionalCoreInterface = VELTATIA.TRS.Common.Region.Core.Base.Interface;
using XmlInterface = VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    /// <summary>
    /// Inherits IIdObject from the common data layer and also declares its own settable ID.
    /// </summary>
    public interface ISubmissionBase : IDisposable, VELTATIA.TRS.Common.Data.Interface.IIdObject
    {
        long ID { get; set; }
        Interface::IConfigurationSettings Settings { get; }
        string Name { get; }
        DataInterface::ISequenceNumber Sequence { get; }
        XmlInterface::IXmlSubmission XmlSubmission { get; }
        AgentInterface::ISubmissionBase Previous { get; }
        AgentInterface::ISubmissionBase AuxiliarySubmission { get; set; }
        RegionalCoreInterface::IServerRegionDtd Region { get; }
        AgentInterface::ITemplate Template { get; }
        Interface::ISchemas Schemas { get; }
        /// <summary>
        /// Takes a signed delta, like IApplicationBase.GetAdjacentSubmission.
        /// </summary>
        AgentInterface::ISubmissionBase GetAdjacent(int delta);
        CommonCoreInterface::ISubmission Handle { get; set; }
        AgentInterface::IApplicationBase Application { get; set; }
        long GetLeafObjectIdFromLeafId(string leafId);
        /// <summary>
        /// A separate lookup from GetLeafObjectIdFromLeafId; its name matches the PreserveLeafID
        /// flag in the clone settings.
        /// </summary>
        long GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId);
        AgentInterface::ILeaf SelectSingleLeaf(string leafId);
        AgentInterface::ILeaf SelectLeaf(string id);
        bool Validate(Interface::ILogger logger);
        string[] RelatedSequenceNumbers { get; }
        AgentInterface::ISubmissionBase Create(AgentInterface::IApplicationBase application, CommonCoreInterface::ISubmission submission, XmlInterface::IXmlSubmission xmlSubmission);
        AgentInterface::ISubmissionBase Open(AgentInterface::IApplicationBase application, CommonCoreInterface::ISubmission submission, XmlInterface::IXmlSubmission xmlSubmission);
        DmsInterface::IDirectory SubmissionFolder { get; }
        long GetObjectIdFromLeafIdForImpELNEREN(string leafId);
    }
}
