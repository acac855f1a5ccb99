using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// UnKnown is 2 while the default 0 is InProgress, so an unset stage is not reported as
    /// unknown.
    /// </summary>
    [DataContract]
    public enum DossierStage
    {
        [EnumMember]
        InProgress = 0,
        [EnumMember]
        Archive = 1,
        [EnumMember]
        UnKnown = 2,
        [EnumMember]
        Active = 3,
        /// <summary>
        /// The stage the dossier data access gives an archived dossier: the same stage as Archive,
        /// which the dossier's archive location and type read (serialized as Archive).
        /// </summary>
        Archived = Archive,
        [EnumMember]
        Backup = 5,
        [EnumMember]
        Cached = 6,
        [EnumMember]
        Compilation = 7,
        [EnumMember]
        Completed = 8,
        [EnumMember]
        Draft = 9,
        /// <summary>The stage the viewer's agents read an archived dossier under: the same stage as Archive.</summary>
        Ectd = Archive,
        [EnumMember]
        Final = 11,
        [EnumMember]
        Inbox = 12,
        [EnumMember]
        Inprogress = 13,
        [EnumMember]
        NEE = 14,
        [EnumMember]
        NotFound = 15,
        [EnumMember]
        Pending = 16,
        [EnumMember]
        Preview = 17,
        [EnumMember]
        Published = 18,
        [EnumMember]
        Publisher = 19,
        [EnumMember]
        Publishing = 20,
        [EnumMember]
        RecycleBin = 21,
        [EnumMember]
        Release = 22,
        [EnumMember]
        Reviewer = 23,
        [EnumMember]
        Tracking = 24,
        [EnumMember]
        Transit = 25,
        [EnumMember]
        Dossier = 26,
        [EnumMember]
        Working = 27,
        [EnumMember]
        InProcess = 28,
        [EnumMember]
        AfterProcess = 29,
        [EnumMember]
        Viewer = 30,
        [EnumMember]
        Production = 31,
        [EnumMember]
        Current = 32,
        [EnumMember]
        NA = 33
    }
}
