using System.Data;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Interface
{
    /// <summary>
    /// Opens the ELNEREN node groups under an ICH node group from the preloaded application data set.
    /// </summary>
    public interface IOpen
    {
        INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, DataSet dsApplication, DataRow drNodeGroup, bool openedFromPrimaryApplication);
    }
}
