/*
 * Read-only identity of a submission: application and submission keys, module bits, region and
 * Ich.
 */
namespace VELTATIA.TRS.Pub.Main.Interface
{
    public interface ISubmissionInfo
    {
        long ApplicationID { get; }
        long SubmissionID { get; }
        Enums.ModuleBits ModuleInfo { get; }
        string Region { get; }
        string Ich { get; }
    }
}
