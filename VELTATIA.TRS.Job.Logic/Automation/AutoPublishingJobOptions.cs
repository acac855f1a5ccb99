/*
 * Declares an options class with no members beyond an empty constructor.
 */
namespace VELTATIA.TRS.Job.Logic.Automation
{
    public class AutoPublishingJobOptions
    {
        
        public AutoPublishingJobOptions()
        {
        }
    }
}
