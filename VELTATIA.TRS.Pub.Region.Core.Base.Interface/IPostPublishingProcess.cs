/*
 * A tool run after publishing; Run returns a CustomProcessReturnValue and gets all processes by
 * ref.
 */
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    public interface IPostPublishingProcess : IPublishingProcess
    {
        CustomProcessReturnValue Run(string tempXmlPath, ref IPostPublishingProcess[] allProcesses, IPublishProcessLogger logger, IPublishProcessAuditLogger auditLogger);
    }
}
