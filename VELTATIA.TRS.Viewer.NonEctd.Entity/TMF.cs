/*
 * Defines a serializable non-eCTD dossier whose Subtype is a serialized data member, and a TMF
 * subclass that fixes Subtype to "--" and keeps the base ArchiveType.
 */
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Entity.DossierView;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.NonEctd.Entity
{
    using Dossier = VELTATIA.TRS.Viewer.Entity.DossierView.Dossier;
    [DataContract]
    public class NonEctdApplication : Dossier
    {
        [DataMember]
        public override string Subtype { get; set; }
    }

    [DataContract]
    public class TMF : NonEctdApplication
    {
        /// <summary>
        /// This property determines the Subtype of the Dossier
        /// </summary>
        public override string Subtype => "--";

        public override string ArchiveType => base.ArchiveType;

        /// <summary>
        /// A TMF always reports zero sequences, whatever else the dossier holds.
        /// </summary>
        public override int SequenceCount => 0;
    }
}
