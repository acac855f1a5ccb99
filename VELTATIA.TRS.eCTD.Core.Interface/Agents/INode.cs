/*
 * Describes a node in a template tree: its name, aliases, properties, owning template, parent and
 * children, and whether it can hold a leaf or a node extension.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Logging.LogEntry;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using ITemplate = VELTATIA.TRS.eCTD.Core.Interface.Agents.ITemplate;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    public interface INode
    {
        ITemplate Template { get; }
        string Name { get; }
        INode SelectNode(INode node);
        bool CanHaveLeaf { get; }
        bool CanHaveNodeExtension { get; }
        /// <summary>
        /// Children is a sequence and Parent a single node, so the tree can be walked both down and
        /// up from any node.
        /// </summary>
        IEnumerable<INode> Children { get; }
        string[] Aliases { get; }
        IPropertyCollection Properties { get; }
        INode Parent { get; }
    }
}
