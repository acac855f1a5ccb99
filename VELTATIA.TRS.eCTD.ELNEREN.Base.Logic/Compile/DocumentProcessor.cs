using VELTATIA.TRS.eCTD.Core.Interface;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic.Compile
{
    /// <summary>
    /// ELNEREN compile document processor; all logic lives in the core base class.
    /// </summary>
    public class DocumentProcessor : Core.Base.Compile.DocumentProcessor
    {
        public DocumentProcessor(IContext context)
            : base(context)
        {
        }
    }
}
