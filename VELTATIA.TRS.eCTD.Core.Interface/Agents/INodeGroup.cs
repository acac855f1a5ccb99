/*
 * Declares an agent node group that wraps a core node group handle and links it to a template,
 * folder, parent, children and sub-groups. It creates node groups from a submission, creates or
 * opens node extensions, and selects node groups by template node ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using CoreNodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using INodeGroup = VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup;
using IProperties = VELTATIA.TRS.eCTD.Core.Interface.Agents.IProperties;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
    using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.INodeExtension;

    public interface INodeGroup
    {
        ITemplate Template { get; }
        /// <summary>
        /// The two Create overloads differ only in whether a core node group is passed with the
        /// submission.
        /// </summary>
        INodeGroup Create(ISubmissionBase submission, CoreNodeGroup nodeGroup);
        INodeGroup Create(ISubmissionBase submission);
        /// <summary>
        /// CreateNodeExtension takes the folder to create under, while OpenNodeExtension takes only
        /// the extension data.
        /// </summary>
        INodeGroup CreateNodeExtension(IFolder folder,INodeExtension nodeExtension);
        INodeGroup OpenNodeExtension(INodeExtension nodeExtension);
        bool IsNodeExtension { get; }
        INodeGroup[] SubNodeGroups { get; }
        IFolder Folder { get; }
        INodeGroup Parent { get; }
        /// <summary>
        /// CoreNodeGroup is the common core interface, so it is a separate type from this agent
        /// INodeGroup.
        /// </summary>
        CoreNodeGroup Handle { get; }
        INodeGroup[] Children { get; }
        string GetMetadataValue(string name);
        bool HasChild(INodeGroup nodeGroup);
        bool IsCompatible(INodeGroup nodeGroup);
        IProperties Properties { get; }
        INode ParentFolder { get; }
        /// <summary>
        /// Both selectors take a template node ID string; one returns a single node group and the
        /// other an array.
        /// </summary>
        INodeGroup SelectSingleNodeGroup(string templateNodeId);
        INodeGroup[] SelectNodeGroups(string templateNodeId);
    }
}
