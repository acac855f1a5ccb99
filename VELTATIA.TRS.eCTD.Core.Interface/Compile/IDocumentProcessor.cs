using VELTATIA.TRS.eCTD.Core.Interface.Agents;

namespace VELTATIA.TRS.eCTD.Core.Interface.Compile
{
    /// <summary>
    /// Works on the file of a leaf before the compiler copies it into the target submission.
    /// </summary>
    public interface IDocumentProcessor
    {
        void Execute(ILeaf leaf);
    }
}
