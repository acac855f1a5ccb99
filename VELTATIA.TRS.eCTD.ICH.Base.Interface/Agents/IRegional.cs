/*
 * Extends the core regional agent for ICH with novel excipients. The alias makes the name
 * IRegional here mean this ICH interface, so the base is written out in full.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IRegional = VELTATIA.TRS.eCTD.ICH.Base.Interface.Agents.IRegional;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface.Agents
{
    public interface IRegional : VELTATIA.TRS.eCTD.Core.Interface.Agents.IRegional
    {
        IEnumerable<INovelExcipient> NovelExcipients { get; }
    }
}
