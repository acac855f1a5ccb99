using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.ICH.Base.Interface
{
    /// <summary>
    /// Builds the ICH metadata summary of a submission, or of several submissions together.
    /// </summary>
    public interface ISummaryView
    {
        VELTATIA.TRS.eCTD.Core.Interface.ISummaryNode PopulateMetadata(INodeGroup ngRoot);
        VELTATIA.TRS.eCTD.Core.Interface.ISummaryNode DisplayCummulativeMetaData(CollectionBase submissions);
    }
}
