/*
 * Views a submission through its backbone XML and ties it to the services that document needs: the
 * DMS file service, configuration settings, region DTD, template, schemas, the core submission in
 * Handle, and the owning application. It maps leaf id strings to numeric leaf object ids and
 * selects single leaves. It also validates into a logger and moves to neighbouring submissions
 * through GetAdjacent and Previous. It is disposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Package.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Job.Interface.Enums;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;
using IXmlSubmission = VELTATIA.TRS.eCTD.Core.Interface.Xml.IXmlSubmission;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using IFile = VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile;
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
    using IServerRegionDtd = VELTATIA.TRS.Common.Region.Core.Base.Interface.IServerRegionDtd;
    using ISubmission = VELTATIA.TRS.Common.Core.Interface.ISubmission;
    using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

    public interface IXmlSubmission : VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase, IDisposable
    {
        IFile FileService { get; }
        long ID { get; set; }
        IConfigurationSettings Settings { get; }
        IServerRegionDtd Region { get; }
        ITemplate Template { get; }
        ISchemas Schemas { get; }
        /// <summary>
        /// Handle is the core submission this XML view wraps, and it can be replaced after
        /// construction.
        /// </summary>
        ISubmission Handle { get; set; }
        IApplicationBase Application { get; }
        /// <summary>
        /// Both lookups turn a string leaf id into a long object id; the second is a separate
        /// variant under the name it carries.
        /// </summary>
        long GetLeafObjectIdFromLeafId(string leafId);
        long GetLeafObjectIdFromLeafIdPreserveLeafID(string leafId);
        string Name { get; }
        string ICHVersion { get; }
        string RegionDTDVersion { get; }
        ISequenceNumber Sequence { get; }
        ILeaf SelectSingleLeaf(string leafId);
        /// <summary>
        /// Reports the outcome as a bool and writes the details to the supplied logger.
        /// </summary>
        bool Validate(ILogger logger);
        ISubmissionBase AuxiliarySubmission { get; set; }
        string[] RelatedSequenceNumbers { get; }
        IDocuments Documents { get; set; }
        IFile OpenDmsFile(string filePath);
        IRegionalXmlDocument RegionalXmlDocument { get; }
        bool Contains(IFile file);
        /// <summary>
        /// Takes the application, the core submission and an XML submission together and returns
        /// the opened submission as ISubmissionBase.
        /// </summary>
        ISubmissionBase Open(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission);
        /// <summary>
        /// Takes an int offset and returns another submission as ISubmissionBase.
        /// </summary>
        ISubmissionBase GetAdjacent(int delta);
        IDirectory Directory { get; }
        ISubmissionBase Previous { get; }
    }
}
