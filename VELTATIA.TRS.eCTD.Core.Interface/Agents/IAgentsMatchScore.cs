using System.Collections.Specialized;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Job.Interface.Enums;

namespace VELTATIA.TRS.eCTD.Core.Interface.Agents
{
    /// <summary>
    /// Scores how well a folder matches metadata values, per DTD package.
    /// </summary>
    public interface IAgentsMatchScore
    {
        byte MatchScore(JobQueueType jobType, IFolderObject folder, StringDictionary values, bool trimMetadataValues);
    }
}
