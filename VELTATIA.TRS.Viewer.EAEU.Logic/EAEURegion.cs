/*
 * EAEURegion extends GeneralRegion with eight string properties for EAEU envelope identifiers, and
 * each one is marked as a data contract member so that it is serialized.
 */
using System;
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Ectd.Entity;

namespace VELTATIA.TRS.Viewer.EAEU.Logic
{
    /// <summary>
    /// Every value is kept as a string, the creation date and time included, so no parsing or
    /// validation happens here.
    /// </summary>
    public class EAEURegion : GeneralRegion
    {
        [DataMember]
        public String EDocId { get; set; }
        [DataMember]
        public String EDocRefId { get; set; }
        [DataMember]
        public String EDocDateTime { get; set; }
        [DataMember]
        public String UnifiedCountryCode { get; set; }
        [DataMember]
        public String RegistrationNumberId { get; set; }
        [DataMember]
        public String ApplicationId { get; set; }
        [DataMember]
        public String RegistrationKindCode { get; set; }
        [DataMember]
        public String SequenceNumber { get; set; }
    }
}
