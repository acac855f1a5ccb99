using System.Data;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.ICH.Base.Interface
{
    /// <summary>
    /// Opens the ICH node groups of a submission from the preloaded application data set.
    /// </summary>
    public interface IOpen
    {
        INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, DataSet dsApplication, DataRow drNodeGroup, bool openedFromPrimaryApplication);
    }
}
