/*
 * Holds one node of the auto lifecycle tree as plain settable properties with no logic. Each node
 * can point up to its Parent and down to its Child nodes, so the tree can be walked either way.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// One node of the auto lifecycle tree: a selected leaf, the target leaf it replaces and their check state.
    /// </summary>
    public class AutoLifeCycleModel
    {
        public string NodeIdTree { get; set; }
        public string AncestorID { get; set; }
        public string ParentLeafID { get; set; }
        public string LeafID { get; set; }
        public string ReplaceLeafID { get; set; }
        public string LeafIdName { get; set; }
        public string Title { get; set; }
        public string TitleLeaf { get; set; }
        public string HRef { get; set; }
        public string FullPath { get; set; }
        public string Operation { get; set; }
        /// <summary>
        /// Check state is held as three separate flags rather than one value; this class does not
        /// tie them together, so each is set on its own.
        /// </summary>
        public bool CheckedState { get; set; }
        public bool IndeterminatedState { get; set; }
        public bool NoneState { get; set; }
        public bool IsExisted { get; set; }
        public string ForeColor { get; set; }
        public string Tooltip { get; set; }
        public AutoLifeCycleModel Parent { get; set; }
        public List<AutoLifeCycleModel> Child { get; set; }
    }
}
