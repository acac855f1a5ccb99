/*
 * Declares one operation that creates a node group for a node extension under a parent folder
 * object. It takes a parameter string, a node title, a folder name, a leaf path, a subfolder flag
 * and the last sort order as a double.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.eCTD.Core.Interface
{
    using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;

    public interface IAddNodeExtensionCommandLogic
    {
        INodeGroup CreateNodeGroupNodeExtension(IFolderObject parent, string param, string nodeTitle, string sFolderName, string leafPath, bool isNodeExtensionSubfolder, double lastSortOrder);
    }
}
