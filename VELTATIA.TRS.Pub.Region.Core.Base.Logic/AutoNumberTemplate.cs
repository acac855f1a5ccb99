using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
    /// <summary>
    /// An auto numbering template: one AutoNumberLevel for each tree level to number, which nodes
    /// it applies to and which node types get a number. Saved and loaded as an
    /// ArrayOfAutoNumberLevel XML file; the serializer maps the levels only, and the saving and
    /// loading code keeps the application and node types in the root's attributes.
    /// </summary>
    [XmlRoot("ArrayOfAutoNumberLevel")]
    public class AutoNumberTemplate : List<AutoNumberLevel>
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [XmlIgnore]
        public AutoNumberApplication Application { get; set; }

        /// <summary>
        /// Node types that get a number; none given numbers every type.
        /// </summary>
        [XmlIgnore]
        public NodeType[] TypeApplications { get; set; }

        public void Add(IAutoNumberLevel level)
        {
            base.Add((AutoNumberLevel)level);
        }

        /// <summary>
        /// Numbers the publication nodes (the Value of each tree node) in tree order. Whole
        /// publication: every node; otherwise only the nodes flagged selected (Tag true), and for
        /// SelectedNodesAndAllChildren their children too. SelectedNodesOnlyAsOneLevel numbers the
        /// selected nodes as one run of level 1 numbers, whatever their depth. A node at a depth
        /// with no level keeps its number. When save is set, each numbered node is written back.
        /// </summary>
        public void ApplyNumbering(LogicalTreeNodeCollection items, bool save)
        {
            if (items == null) return;
            foreach (var level in this) level.Restart();
            var levels = new Hashtable();
            Number(items, 1, false, levels, save);
        }

        private void Number(LogicalTreeNodeCollection nodes, int depth, bool parentSelected, Hashtable levels, bool save)
        {
            foreach (ILogicalTreeNode node in nodes)
            {
                bool flagged = node.Tag is bool b && b;
                bool selected = Application == AutoNumberApplication.EntirePublication
                                || flagged
                                || (parentSelected && Application == AutoNumberApplication.SelectedNodesAndAllChildren);

                var pubNode = node.Value as IPubNode;
                if (selected && pubNode != null && AppliesTo(pubNode.NodeType))
                {
                    int levelNumber = Application == AutoNumberApplication.SelectedNodesOnlyAsOneLevel ? 1 : depth;
                    var level = this.FirstOrDefault(l => l.Level == levelNumber);
                    if (level != null)
                    {
                        pubNode.NodeNumber = level.GetCurrentNodeNumber(levelNumber, ref levels);
                        // A new number on this level starts the levels below it again.
                        foreach (var lower in this.Where(l => l.Level > levelNumber))
                        {
                            lower.Restart();
                        }
                        if (save)
                        {
                            Log.Debug("Saving node number " + pubNode.NodeNumber + " of node " + pubNode.ID);
                            pubNode.UpdateDb(false);
                        }
                    }
                }

                if (node.Children is LogicalTreeNodeCollection children && children.Count > 0)
                {
                    Number(children, depth + 1, selected, levels, save);
                }
            }
        }

        private bool AppliesTo(NodeType type)
        {
            return TypeApplications == null || TypeApplications.Length == 0 || TypeApplications.Contains(type);
        }
    }
}
