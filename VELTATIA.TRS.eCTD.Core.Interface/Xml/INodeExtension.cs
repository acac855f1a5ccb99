/*
 * Describes a node extension inside a backbone XML document, extending the core node extension. It
 * adds a title, folder name, parent node, sort order, regional flag and the leaf elements it
 * holds. It can report its nesting level and sub-path, read a metadata value by name, and create a
 * node group under a parent folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.Xml.INodeExtension;

namespace VELTATIA.TRS.eCTD.Core.Interface.Xml
{
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

    public interface INodeExtension : VELTATIA.TRS.eCTD.Core.Interface.INodeExtension
    {
        bool IsRegional { get; }
        string Title { get; }
        string FolderName { get; }
        IList<ILeafElement> Leaves { get; }
        INode Parent { get; }
        double SortOrder { get; }
        string GetMetadataValue(string name);
        int GetNodeExtensionLevel();
        string GetNodeExtensionSubPath();
        /// <summary>
        /// Same shape as ISpecialNodeExtension.CreateNodeExtension; a call that leaves out
        /// sortOrder passes -1.
        /// </summary>
        Common.Core.Interface.INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param, double sortOrder = -1);
    }
}
