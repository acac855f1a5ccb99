/*
 * A data-contract record of one named configuration value: a numeric key, a config name, a value
 * name and the value as a string.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// DataContractSerializer writes only members marked DataMember; all four properties here carry
    /// it.
    /// </summary>
    [DataContract]
    public class VELVOVOConfig
    {
        /// <summary>
        /// Key 
        /// </summary>
        [DataMember]
        public long Key
        {
            get;
            set;
        }

        /// <summary>
        /// Config Name 
        /// </summary>
        [DataMember]
        public string ConfigName
        {
            get;
            set;
        }

        /// <summary>
        /// Value Name 
        /// </summary>
        [DataMember]
        public string ValueName
        {
            get;
            set;
        }

        /// <summary>
        /// StringValue 
        /// </summary>
        [DataMember]
        public string StringValue
        {
            get;
            set;
        }
    }
}
