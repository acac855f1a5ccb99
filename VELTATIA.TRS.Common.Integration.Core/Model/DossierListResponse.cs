/*
 * Response shapes for dossier lists: DossierResponse carries a message and an integer status, and
 * DossierListResponse adds the list of Dossier summaries as DossierData.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Common.Integration.Core.Model
{
    [DataContract]
    public class DossierResponse
    {
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public int Status { get; set; }
    }

    [DataContract]
    public class DossierListResponse : DossierResponse
    {
        [DataMember]
        public List<Dossier> DossierData { get; set; }
    }
}
