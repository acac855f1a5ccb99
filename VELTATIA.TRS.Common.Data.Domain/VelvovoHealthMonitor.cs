/*
 * Holds one instance's name, alias, integer type and instance data string, plus its last-modified
 * time.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class VelvovoHealthMonitor
    {
        public long ID { get; set; }
        public string InstanceName { get; set; }
        public string Alias { get; set; }
        public int Type { get; set; }
        public string InstanceData { get; set; }
        /// <summary>
        /// Non-nullable, so a record never given a value holds DateTime.MinValue.
        /// </summary>
        public DateTime LastModified { get; set; }
    }
}
