/*
 * Holds a new application's name, description and the submission details used to create it.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;


namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class CreateApplicationInfo : ICreateApplicationInfo
    {
        public ICreateSubmissionInfo CreateSubmissionInfo
        {
            get;set;
        }
        
        public string Description
        {
            get;set;
        }

        public string Name
        {
            get;set;
        }


    }
}
