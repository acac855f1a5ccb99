using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.Ectd.Region.Interface
{
    /// <summary>Reads the regional part of a submission for one region, DTD version, dossier type and stage.</summary>
    public interface IRegionProcessor
    {
        void Process(Submission submission, object source, ref string langCode, EctdProcessMode mode = EctdProcessMode.Information, string expandNodeId = "",
            ReadModeType readMode = ReadModeType.Normal, int nextLeaf = -1, string module = "");
    }
}
