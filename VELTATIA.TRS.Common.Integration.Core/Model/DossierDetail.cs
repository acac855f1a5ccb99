/*
 * Full description of one dossier: identifiers, submission and application details, version
 * strings, storage repositories, metadata groups by kind and the folder tree.
 * DossierDetailResponse wraps one such record under the JSON field dossierData, next to the status
 * and message it inherits from BaseResponse. These members carry no JsonProperty, so
 * Newtonsoft.Json, which honours DataContract and DataMember, uses their C# names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    [DataContract]
    public class DossierDetail
    {
        /// <summary>
        /// Nullable, so a missing record id stays null rather than becoming 0.
        /// </summary>
        [DataMember]
        public int? RecordId { get; set; }

        [DataMember]
        public string Type { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string UID { get; set; }

        [DataMember]
        public string SubmissionFormat { get; set; }

        /// <summary>
        /// Kept as a string here, while Dossier.SequenceNumber is an int, so moving a value between
        /// them needs parsing.
        /// </summary>
        [DataMember]
        public string SequenceNumber { get; set; }

        [DataMember]
        public string ApplicationNumber { get; set; }

        [DataMember]
        public string SubmissionType { get; set; }

        [DataMember]
        public string ApplicationType { get; set; }

        [DataMember]
        public string ProcedureNumber { get; set; }

        [DataMember]
        public string Region { get; set; }

        [DataMember]
        public string AdditionalInfo { get; set; }

        [DataMember]
        public string IchDTDVersion { get; set; }

        [DataMember]
        public string RegionName { get; set; }

        [DataMember]
        public string RegionDTDVersion { get; set; }

        [DataMember]
        public string ElnerenDtdVersion { get; set; }

        /// <summary>
        /// An array, unlike the List members below, and null when absent.
        /// </summary>
        [DataMember]
        public DossierRepository[] Repositories { get; set; }

        [DataMember]
        public List<Product> ProductInfo { get; set; }

        [DataMember]
        public List<Substance> SubstanceInfo { get; set; }

        [DataMember]
        public List<Appendix32> Appendix32Info { get; set; }

        [DataMember]
        public List<FolderDocument> DossierContent { get; set; }

        [DataMember]
        public List<Indication> IndicationInfo { get; set; }

        [DataMember]
        public List<NovelExcipient> NovelExcipientInfo { get; set; }
    }

    [DataContract]
    public class DossierDetailResponse : BaseResponse
    {
        [DataMember]
        [JsonProperty("dossierData")]
        public DossierDetail DossierData { get; set; }
    }
}
