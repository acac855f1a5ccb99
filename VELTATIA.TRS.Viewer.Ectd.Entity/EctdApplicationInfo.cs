/*
 * Specializes the DossierView Dossier for eCTD: construction sets an ArchiveRepository, an
 * EctdConnection and the type label eCTD.
 */
using System.Runtime.Serialization;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    [DataContract(IsReference = true)]
    public class EctdApplicationInfo : Dossier
    {
        [DataMember]
        public override int SequenceCount { get; set; }

        public EctdApplicationInfo()
        {
            Repository = new ArchiveRepository();
            Connection = new EctdConnection();
            DossierType = "eCTD";
        }
    }
}
