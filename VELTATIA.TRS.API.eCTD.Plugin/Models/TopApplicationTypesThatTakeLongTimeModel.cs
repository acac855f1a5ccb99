/*
 * Chart data made of two lists: job type totals, and application types. Each application type
 * carries a metadata name, descriptive text, an int array of counts and a total.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    public class TopApplicationTypesThatTakeLongTimeModel
    {
        public List<JobTypeModel> JobTypes { get; set; }
        public List<ApplicationTypeModel> ApplicationTypes { get; set; }
    }

    public class JobTypeModel
    {
        public string JobType { get; set; }
        public int Total { get; set; }
    }

    public class ApplicationTypeModel
    {
        public string MetaDataName { get; set; }
        public string DescriptiveMetaData { get; set; }
        public int[] JobTypeData { get; set; }
        public int Total { get; set; }
    }
}
