namespace VELTATIA.TRS.Common.Data.Domain
{
    using System;

    /// <summary>
    /// One queued job; ItemKey and SubItemKey say what it works on, and ItemName and SubItemName
    /// carry their names.
    /// </summary>
    public class VelvovoJobqueue
    {
        public long JobKey { get; set; } // JobKey (Primary key)
        public long? JobType { get; set; } // JobType
        public long? JobStatus { get; set; } // JobStatus
        public string UserName { get; set; } // UserName (length: 255)
        public long? ItemKey { get; set; } // ItemKey
        public long? SubItemKey { get; set; } // SubItemKey
        public long? Priority { get; set; } // Priority
        public string Options { get; set; } // Options (length: 255)
        public string ServerName { get; set; } // ServerName (length: 255)
        /// <summary>
        /// CreationDate, StartDate and EndDate stay null until the job reaches each stage.
        /// </summary>
        public DateTime? CreationDate { get; set; } // CreationDate
        public DateTime? StartDate { get; set; } // StartDate
        public DateTime? EndDate { get; set; } // EndDate
        public string Parameter { get; set; } // Parameter (length: 255)
        /// <summary>
        /// Error, Warning and Information are counts that are not nullable, so the constructor sets
        /// them to 0 and a new job starts with no messages.
        /// </summary>
        public int Error { get; set; } // Error
        public int Warning { get; set; } // Warning
        public int? ProductKey { get; set; } // ProductKey
        public string ItemName { get; set; } // ItemName (length: 255)
        public string SubItemName { get; set; } // SubItemName (length: 255)
        public long Information { get; set; } // Information

        public VelvovoJobqueue()
        {
            Error = 0;
            Warning = 0;
            Information = 0;
        }
    }
}
