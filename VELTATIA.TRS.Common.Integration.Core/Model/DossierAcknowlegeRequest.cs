/*
 * Builds the JSON body of a dossier acknowledgement: the dossier's reference identifier and type,
 * a status, per-group metadata results and the dossier's folder tree. Field names come from
 * JsonProperty, which Newtonsoft.Json prefers over the DataMember attributes. Each constructor
 * fills only part of the request, so the members it skips stay null until a caller sets them.
 * DossierAckResponse reads back an integer status and a message.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    [DataContract]
    public class DossierAckRequest
    {       
        [DataMember]
        [JsonProperty("dossierIdentificationInfo")]
        public DossierIdentificationInfo DossierIdentification { get; set; }

        [DataMember]
        [JsonProperty("dossierInfo")]
        public DossierInfoAckRequest DossierInfo { get; set; }

        [DataMember]
        [JsonProperty("productInfo")]
        public List<Product> ProductInfo { get; set; }

        [DataMember]
        [JsonProperty("substanceInfo")]
        public List<Substance> SubstanceInfo { get; set; }

        [DataMember]
        [JsonProperty("indicationInfo")]
        public List<Indication> IndicationInfo { get; set; }

        [DataMember]
        [JsonProperty("additionalInfo")]
        public List<MetaDataGroupAckInfo> AdditionalInfo { get; set; }
        
        [DataMember]
        [JsonProperty("dossierContent")]
        public FolderDocument DossierContent { get; set; } 

        /// <summary>
        /// Starts a request with an empty AdditionalInfo list and a DossierInfo whose Status is
        /// still null; the product, substance, indication and content members stay null.
        /// </summary>
        public DossierAckRequest(string dossierRecordId, string dossierType)
        {
            DossierIdentification = new DossierIdentificationInfo
            {
                ReferenceIdentifier = dossierRecordId,
                Type = dossierType,
            };

            AdditionalInfo = new List<MetaDataGroupAckInfo>();
            DossierInfo = new DossierInfoAckRequest();
        }
        /// <summary>
        /// Sets the status directly and attaches the folder tree; unlike the first constructor,
        /// AdditionalInfo and the other lists are left null.
        /// </summary>
        public DossierAckRequest(string referenceIdentifier, string dossierType, string ackRequestStatus, FolderDocument dossierContent)
        {
            DossierIdentification = new DossierIdentificationInfo
            {
                ReferenceIdentifier = referenceIdentifier,
                Type = dossierType,
            };

            DossierInfo = new DossierInfoAckRequest {
                Status = ackRequestStatus
            };

            DossierContent = dossierContent;
        }
    }

    /// <summary>
    /// Has the same two JSON fields as BaseResponse, but it is a separate type and does not inherit
    /// from it.
    /// </summary>
    public class DossierAckResponse
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
