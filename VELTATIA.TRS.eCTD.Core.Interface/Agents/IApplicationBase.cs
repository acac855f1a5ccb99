/*
 * Declares the contract for an application object that holds configuration settings, a handle, a
 * permission and an array of submissions. It hands out submission objects by sequence, by name, or
 * by a signed offset from a named submission, and can create or open them alongside an auxiliary
 * submission. It extends IDisposable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    using IConfigurationSettings = VELTATIA.TRS.eCTD.Core.Interface.IConfigurationSettings;

    public interface IApplicationBase : IDisposable
    {
        /// <summary>
        /// Create returns an IApplicationBase rather than being a constructor, so an existing
        /// instance serves as the factory for a new one named by name with the given settings.
        /// </summary>
        IApplicationBase Create(string name, IConfigurationSettings settings);
        IConfigurationSettings Settings { get; }
        IEctdApplication Handle { get; set; }
        IPermission Permission { get; }
        ISubmissionBase[] Submissions { get; }
        ISubmissionBase Open(ISequenceNumber sequence, ISubmissionBase auxiliarySubmission);
        bool Exists(string name);
        long ID { get; set; }
        string Name { get; set; }
        ISubmissionBase GetSubmission(SequenceNumber sequence);
        ISubmissionBase CreateSubmission(string name, ISubmissionBase auxiliarySubmission);
        /// <summary>
        /// delta is a signed int, so the adjacent submission may lie on either side of the named
        /// one.
        /// </summary>
        ISubmissionBase GetAdjacentSubmission(string name, int delta);
        string Description { get; set; }
        ISubmissionBase OpenSubmission(string name, ISubmissionBase auxiliarySubmission);
        ILeaf SelectSingleLeaf(ILeaf leaf, string href, bool selectReferencedTarget);
        DocumentType DocumentType { get; }
    }
}
