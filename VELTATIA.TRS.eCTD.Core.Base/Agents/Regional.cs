/*
 * Gives access to a submission's regional node group: its root folder, wrapped as an agent node
 * through the injected NodeFactory, and its regional name, taken from the group template's type.
 */
namespace VELTATIA.TRS.eCTD.Core.Base.Agents
{
    using System;
    using VELTATIA.TRS.Common.Core.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface;
    using VELTATIA.TRS.eCTD.Core.Interface.Agents;
    using global::Unity;
    using CoreNodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
    using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;

    public class Regional : IRegional
    {
        [Dependency]
        public Func<NodeFactory> NodeFactory { get; set; }
        protected INode _node = null;

        public Regional(ISubmissionBase submission, CoreNodeGroup nodeGroup)
        {
            this.Submission = submission;
            this.NodeGroup = nodeGroup;
        }
        protected CoreNodeGroup NodeGroup { get; set; }
        public virtual ISubmissionBase Submission { get; private set; }
        public virtual INode Node
        {
            get {
                // Built on first read from the core group's root folder and then cached;
                // NodeFactory must be injected before this runs.
                return this._node ?? (this._node = this.NodeFactory().Create(this.NodeGroup.RootFolder));
            }
        }

        public virtual string RegionalName
        {
            get {
                return this.NodeGroup.Template.Type;
            }
        }
    }
}
