/*
 * Single string constant naming a repository for automatic submission.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    public class TrsAutoSubmissionRepoConstants
    {
        public const string TortenexRepo = "tortenexRepo";
    }
}
