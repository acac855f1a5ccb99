using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.WCF.DMS.Domain
{
    /// <summary>
    /// Represents a Event Log Entry
    /// </summary>
    [DataContract(IsReference = true)]
    public class DmsLogEntry : DmsBase
    {
        /// <summary>
        ///  Hold the Resources Key
        /// </summary>
        [DataMember]
        public string ResourceName { get; set; }

        /// <summary>
        /// Hold the Resource Value (after DMS localization)
        /// </summary>
        [DataMember]
        public string ResourceValue { get; set; }

        /// <summary>
        /// Additional Arguments in the Template
        /// </summary>
        [DataMember]
        public IList<DmsNameValueItem> Arguments { get; set; }
    }
}
