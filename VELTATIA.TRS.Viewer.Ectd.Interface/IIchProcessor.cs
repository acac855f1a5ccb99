using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Ectd.Interface;

namespace VELTATIA.TRS.Viewer.Ectd.ICH.Interface
{
    /// <summary>Reads the ICH backbone of a submission for one DTD version, dossier type and stage.</summary>
    public interface IIchProcessor
    {
        void Process(Submission submission, IEctdRepository repository, object source, string langCode, EctdProcessMode mode, string expandNodeId,
            ReadModeType readMode, string module, int nextLeaf);
    }
}
