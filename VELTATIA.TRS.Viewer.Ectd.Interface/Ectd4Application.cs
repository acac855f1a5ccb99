using System.Runtime.Serialization;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.Entity;

namespace VELTATIA.TRS.Viewer.Ectd4.Region.Entity
{
    /// <summary>An eCTD4 dossier: the keyword references of its sequences, keyed by sequence number.</summary>
    [DataContract(IsReference = true)]
    public class Ectd4Application : EctdApplication
    {
        [DataMember]
        public Dictionary<string, List<Ectd4ReferenceObject>> KeyReferences { get; set; }
    }
}
