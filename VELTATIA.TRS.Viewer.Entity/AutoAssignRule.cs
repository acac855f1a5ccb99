using System;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Workflow Auto Assign Rule
    /// </summary>
    public class AutoAssignRule
    {
        /// <summary>
        /// Rule Id
        /// </summary>
        public long RuleId { get; set; }

        /// <summary>
        /// Rule Name
        /// </summary>
        public string RuleName { get; set; }

        /// <summary>
        /// Field Name
        /// </summary>
        public string FieldName { get; set; }

        /// <summary>
        /// Value
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Operator
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// Assign to user
        /// </summary>
        public long AssignToUser { get; set; }

        /// <summary>
        /// Username
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Role
        /// </summary>
        public string Role { get; set; }

        /// <summary>
        /// Priority
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// Created Date
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Modified Date
        /// </summary>
        public DateTime ModifiedDate { get; set; }

        /// <summary>
        /// Updated By
        /// </summary>
        public string UpdatedBy { get; set; }
    }
}
