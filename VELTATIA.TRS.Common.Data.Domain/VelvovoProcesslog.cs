namespace VELTATIA.TRS.Common.Data.Domain
{
    using System;

    /// <summary>
    /// One log line; StringResourceId names a message resource and Param0 to Param5 fill its
    /// placeholders. Each is limited to 255 characters.
    /// </summary>
    public class VelvovoProcesslog
    {
        public long LogKey { get; set; } // LogKey (Primary key)
        /// <summary>
        /// JobKey is nullable, so a log line may exist without a job, but ItemKey is always
        /// required.
        /// </summary>
        public long? JobKey { get; set; } // JobKey
        public long ItemKey { get; set; } // ItemKey
        public long? SubItemKey { get; set; } // SubItemKey
        public int? ProcessType { get; set; } // ProcessType
        public DateTime? ProcessDate { get; set; } // ProcessDate
        public long? SubjectKey { get; set; } // SubjectKey
        public long? SubjectType { get; set; } // SubjectType
        public long? ErrorType { get; set; } // ErrorType
        public string StringResourceId { get; set; } // StringResourceID (length: 255)
        public string Param0 { get; set; } // Param0 (length: 255)
        public string Param1 { get; set; } // Param1 (length: 255)
        public string Param2 { get; set; } // Param2 (length: 255)
        public string Param3 { get; set; } // Param3 (length: 255)
        public string Param4 { get; set; } // Param4 (length: 255)
        public string Param5 { get; set; } // Param5 (length: 255)
        public string LeafID { get; set; } // LeafID (length: 255)
    }
}
