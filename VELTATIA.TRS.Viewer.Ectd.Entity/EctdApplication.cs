/*
 * An eCTD dossier that also holds its submissions in a string-keyed dictionary, created empty,
 * along with a language code and an application key. The base constructor runs first, so
 * Repository, Connection and DossierType are already set here.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    [DataContract(IsReference = true)]
    public class EctdApplication : EctdApplicationInfo
    {
        [DataMember]
        public Dictionary<string, Submission> Submissions { get; set; }

        [DataMember]
        public override int SequenceCount { get; set; }

        public EctdApplication()
        {
            Submissions = new Dictionary<string, Submission>();
        }

        [DataMember]
        public string LanguageCode { get; set; }

        [DataMember]
        public long ApplicationKey { get; set; }

        /// <summary>
        /// Neither flag is a data member, so both come back false after a data contract round trip.
        /// </summary>
        public bool CachingDossier { get; set; }
        // Is mixed dossier ? 
        public bool IsMixedDossier { get; set; }
    }
}
