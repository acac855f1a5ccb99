using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.Compile
{
    /// <summary>
    /// ELNEREN-specific document content type; adds no behaviour to the core compile base.
    /// </summary>
    public class DocContent : Core.Base.Compile.DocContent
    {
        public DocContent(ISubmissionBase submission, Common.ELNEREN.Base.Interface.IElneren elneren, ILeaf leaf, ISchema schema)
            : base(submission, elneren, leaf, schema)
        {
        }
    }
}
