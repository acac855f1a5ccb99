/*
 * Carries the fields used to add a dossier record: a long DossierKey and a separate int Key,
 * descriptive text, dates, flags and an EctdConnection object. SequenceCount and Subtype are
 * virtual, so a subclass can override them. LastOpenedDate and LastCachingDate are nullable, but
 * ModifiedDate is not.
 */
using System;
using VELTATIA.TRS.Viewer.Entity.DossierView;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    public class AddDossierParams
    {
        public long DossierKey { get; set; }
        public string Product { get; set; }
        public string Name { get; set; }
        public string DossierType { get; set; }
        public string RelativePath { get; set; }
        public string Region { get; set; }
        public DateTime ModifiedDate { get; set; }
        public virtual int SequenceCount { get; set; }
        public virtual string Subtype { get; set; }
        public bool IsManualClassify { get; set; }
        public bool HasCorrespondence { get; set; }
        public DateTime? LastOpenedDate { get; set; }
        public DateTime? LastCachingDate { get; set; }
        public VELTATIA.TRS.Viewer.Entity.DossierView.EctdConnection Connection { get; set; }
        public int Key { get; set; }
    }
}
