using System.Data;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    /// <summary>
    /// Opens a region's submissions and node groups from the preloaded application data set.
    /// </summary>
    public interface IOpen
    {
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, bool openedFromPrimaryApplication = false);
        INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, DataSet dsApplication, DataRow drNodeGroup, bool openedFromPrimaryApplication);
    }
}
