/*
 * Builds a tree of selectable models from publication nodes. The constructor stores the node in
 * Tag and recurses through the ConvertNodeTo helpers, which create one model per child by
 * reflection. The whole subtree is therefore built eagerly when the root is constructed.
 */
using System.Collections;
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Enums;
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class TreeNodeModel
    {
        public TreeNodeModel()
        {
        }

        public TreeNodeModel(IPubNode node, AutoNumberApplication application)
        {
            // A null node leaves Tag null, IsSelected false and Nodes null; a node without child
            // nodes also leaves Nodes null.
            if (node != null)
            {
                Tag = node;
                // The same application value is passed to every child, so one call marks the whole
                // subtree selected unless that value is None.
                IsSelected = application != AutoNumberApplication.None;

                if (node.ChildNodes != null)
                {
                    Nodes = ConvertNodeTo<TreeNodeModel>(node.ChildNodes, application);
                }
            }
        }

        public object Tag { get; set; }

        public bool IsSelected { get; set; }

        public IList<TreeNodeModel> Nodes { get; set; }

        /// <summary>
        /// Values must be IPubNode, or the loop cast throws. The loop enumerates the SortedList's
        /// values rather than its DictionaryEntry items.
        /// </summary>
        public static IList<TNode> ConvertNodeTo<TNode>(SortedList col, AutoNumberApplication application) where TNode : TreeNodeModel
        {
            var nodeList = new List<TNode>();
            foreach (IPubNode node in col.Values)
            {
                // Activator looks for a public constructor taking an IPubNode and an
                // AutoNumberApplication, so a TNode without one makes this call throw.
                var newNode = System.Activator.CreateInstance(typeof(TNode), new object[] { node, application }) as TNode;
                nodeList.Add(newNode);
            }

            return nodeList;
        }

        public static IList<TNode> ConvertNodeTo<TNode>(IList col, AutoNumberApplication application) where TNode : TreeNodeModel
        {
            var nodeList = new List<TNode>();
            // Elements must be IPubNode or the loop cast throws; the result keeps the list order.
            foreach (IPubNode node in col)
            {
                var newNode = System.Activator.CreateInstance(typeof(TNode), new object[] { node, application }) as TNode;
                nodeList.Add(newNode);
            }

            return nodeList;
        }
    }
}
