/*
 * Adds the data of a special folder to the node extension contract: folder name, title, sort
 * order, parent node, regional flag and its ISpecialFolderDefinition. CreateNodeExtension builds a
 * node group under a parent folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
    using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;

    public interface ISpecialNodeExtension : VELTATIA.TRS.eCTD.Core.Interface.INodeExtension
    {
        string FolderName { get; }
        bool IsRegional { get; }
        INode Parent { get; }
        double SortOrder { get; }
        ISpecialFolderDefinition SpecialFolderDefinition { get; }
        string Title { get; }
        /// <summary>
        /// A call that leaves out sortOrder passes -1; title, folderName, param and the subfolder
        /// flag always come from the caller.
        /// </summary>
        INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param, double sortOrder = -1);
        string GetMetadataValue(string name);
    }
}
