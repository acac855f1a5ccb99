using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// Keys of the checked placeholder leaves, split by whether they already hold a file.
    /// </summary>
    public class FileObjectLeavesResult
    {
        public List<long> FileObjectLeaves { get; set; } = new List<long>();
        public List<long> NoneFileObjectLeaves { get; set; } = new List<long>();
    }
}
