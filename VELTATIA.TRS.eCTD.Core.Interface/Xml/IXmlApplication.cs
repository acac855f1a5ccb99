/*
 * Describes an application backed by XML backbones. It extends the application base with its
 * submissions, id, name, description, DMS path and directory, document type, permission and
 * settings. Submissions are created or opened by name with an auxiliary submission passed along. A
 * neighbouring submission is reached by name plus an int delta. It can also select a single leaf
 * by href and create an application from a name and settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Domain;
using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase;
using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
using IDirectory = VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectory;
using IDirectoryPath = VELTATIA.TRS.eCTD.Core.Interface.Dms.IDirectoryPath;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using IApplication = VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase;
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;
    using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
    using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase;

    public interface IXmlApplication : VELTATIA.TRS.eCTD.Core.Interface.Agents.IApplicationBase, IDisposable
    {
        ISubmission[] Submissions { get; }
        /// <summary>
        /// Handle exposes the IEctdApplication that this contract sits over.
        /// </summary>
        VELTATIA.TRS.Common.Core.Interface.IEctdApplication Handle { get; }
        VELTATIA.TRS.eCTD.Core.Interface.IPermission Permission { get; }
        VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase CreateSubmission(string name, VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase auxiliarySubmission);
        /// <summary>
        /// The neighbour is picked from a name and an int delta rather than from a submission
        /// object.
        /// </summary>
        VELTATIA.TRS.eCTD.Core.Interface.Agents.ISubmissionBase GetAdjacentSubmission(string name, int delta);
        long ID { get; set; }
        IDirectoryPath Path { get; }
        DocumentType DocumentType { get; }
        ISubmission OpenSubmission(string name, ISubmission auxiliarySubmission);
        string Name { get; set; }
        string Description { get; set; }
        /// <summary>
        /// The starting leaf, the href and the selectReferencedTarget flag are all passed in, and
        /// the result is a single agent leaf.
        /// </summary>
        ILeaf SelectSingleLeaf( ILeaf leaf, string href, bool selectReferencedTarget);
        IConfigurationSettings Settings { get; }
        IDirectory Directory { get; }
        /// <summary>
        /// Create returns the base application contract, not IXmlApplication, so callers that need
        /// this interface must cast.
        /// </summary>
        IApplication Create(string name, IConfigurationSettings settings);
    }
}
