using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    /// <summary>
    /// Builds the regional metadata summary of a submission, or of several submissions together.
    /// </summary>
    public interface ISummaryView
    {
        VELTATIA.TRS.eCTD.Core.Interface.ISummaryNode PopulateMetadata(INodeGroup ngRoot);
        VELTATIA.TRS.eCTD.Core.Interface.ISummaryNode DisplayCummulativeMetaData(CollectionBase submissions);
        string NewSequenceNumber { get; set; }
    }
}
