/*
 * Types for a per-owner submission chart. The DB row extends PrivilegeByApplicationModel with a
 * status number, a status name and a user name. The per-user item holds a total and counts by
 * status name. The response holds named series of user counts plus category labels.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.SubmissionByOwnerWidget
{
    public class SubmissionByOwnerDBModel : PrivilegeByApplicationModel
    {
        public int Status { get; set; }
        public string StatusName { get; set; }
        public string UserName { get; set; }
    }

    public class SubmissionByOwnerItemModel
    {
        public string UserName { get; set; }
        public int TotalCount { get; set; }
        /// <summary>
        /// Keyed by status name with the default string comparer, which is case-sensitive, so names
        /// must match exactly.
        /// </summary>
        public Dictionary<string, int> StatusCountByUser { get; set; }
    }


    public class SubmissionByOwnerModel
    {
        public string Name { get; set; }
        public SubmissionStatusByUser[] Data { get; set; }
    }
    public class SubmissionByOwnerResponse
    {
        public List<SubmissionByOwnerModel> Data { get; set; }
        public string[] Categories { get; set; }
    }

    public class SubmissionStatusByUser
    {
        public int Count { get; set; }
        public string UserName { get; set; }
    }
}
