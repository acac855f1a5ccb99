/*
 * Represents one leaf met during import. It wraps the backbone leaf element and its file name. It
 * reports whether it belongs to a node extension and whether it can be converted from its element,
 * validates through a logger, and holds the resulting ILeafObject.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.Core.Interface.Import
{
    using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
    using ILeafElement = VELTATIA.TRS.eCTD.Core.Interface.Xml.ILeafElement;

    public interface ILeaf : IDisposable
    {
        ILeafElement LeafElement { get; }
        String FileName { get; }
        bool IsNodeExtension { get; }
        bool CanConvertFromLeafElement { get; }
        IFolder Folder { get; }
        Boolean Validate(ILogger logger);
        /// <summary>
        /// ImportedLeaf is the only member here that can be set as well as read.
        /// </summary>
        ILeafObject ImportedLeaf { get; set; }
    }
}
