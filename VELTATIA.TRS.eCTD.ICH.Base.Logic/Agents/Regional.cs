/*
 * Represents the ICH region for a submission's node group. The region name is fixed to "Ich". The
 * novel excipient list is fetched on first read through an injected factory and kept for later
 * reads.
 */
using System;
using System.Collections.Generic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using Unity;
using INodeGroup = VELTATIA.TRS.Common.Core.Interface.INodeGroup;
using IRegional = VELTATIA.TRS.eCTD.ICH.Base.Interface.Agents.IRegional;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic.Agents
{
    public class Regional : Core.Base.Agents.Regional, IRegional
    {
        [Dependency]
        public Func<INovelExcipient> CreateNovelExcipient { get; set; }

        protected IEnumerable<INovelExcipient> _novelExcipients = null;
        public Regional(ISubmissionBase submission, INodeGroup nodeGroup) : base(submission, nodeGroup)
        {
        }

        public virtual IEnumerable<INovelExcipient> NovelExcipients
        {
            get
            {
                // A null result is not cached, so the factory lookup runs again on each read until
                // a list comes back.
                if (_novelExcipients == null) _novelExcipients = CreateNovelExcipient().GetNovelExcipients(NodeGroup);
                return _novelExcipients;
            }
        }

        public override string RegionalName
        {
            get => "Ich";
        }
    }

}
