/*
 * Object kinds exchanged through data contracts; every member is marked EnumMember, so it
 * serializes by name. Several names are aliases of another member's value (AppSecObjUser of User,
 * DossierKey of Dossier), so they never form a separate case once reduced to a number.
 */
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity
{
    [DataContract]
    public enum ObjectType
    {
        [EnumMember]
        User = 1,
        [EnumMember]
        Group = 2,
        [EnumMember]
        Administration = 16,
        [EnumMember]
        Repository = 111,
        [EnumMember]
        EctdConnection = 112,
        [EnumMember]
        DossierType = 113,
        /// <summary>
        /// This member is marked EnumMember, so it can be sent through a data contract
        /// serializer.
        /// </summary>
        [EnumMember]
        EctdDossierType = 208,
        /// <summary>
        /// This member is declared after EctdDossierType (208), but every value here is explicit,
        /// so the order of declaration does not change any value.
        /// </summary>
        [EnumMember]
        Dossier = 114,
        [EnumMember]
        TMF = 115,
        [EnumMember]
        TMFView = 116,
        [EnumMember]
        Document = 117,
        [EnumMember]
        Submission = 118,
        [EnumMember]
        CorrespondenceSettings = 200,
        [EnumMember]
        DossierClassification = 201,
        [EnumMember]
        SubtypeConfiguration = 202,
        /// <summary>
        /// Subtype is only another name for SubtypeConfiguration (202).
        /// </summary>
        [EnumMember]
        Subtype = SubtypeConfiguration,
        [EnumMember]
        UserPreference = 203,
        /// <summary>
        /// This member shares 203 with UserPreference, so a stored 203 cannot tell which of the two
        /// was meant, and a switch cannot list both.
        /// </summary>
        [EnumMember]
        DossierTypeModule = 203,
        [EnumMember]
        DossierModule = 204,
        [EnumMember]
        SubmissionModule = 205,
        [EnumMember]
        RepositoryModule = 206,
        [EnumMember]
        EctdConnectionModule = 207,
        [EnumMember]
        Task = 209,
        /// <summary>
        /// All (210) is an ordinary value, not a combination of others, because the enum has no
        /// Flags attribute.
        /// </summary>
        [EnumMember]
        All = 210,
        [EnumMember]
        AppSecObjGroup = Group,
        [EnumMember]
        AppSecObjUser = User,
        [EnumMember]
        DossierKey = Dossier,
        /// <summary>
        /// The values jump from 210 to 215, so 211 to 214 name no member.
        /// </summary>
        [EnumMember]
        File = 215,
        [EnumMember]
        ModulePrivilege = 216,
        [EnumMember]
        Resource_Submission = 217,
        [EnumMember]
        SubmissionKey = Submission,
        /// <summary>
        /// Unknown is 221, not 0; a field that was never set holds 0, which names no member.
        /// </summary>
        [EnumMember]
        Unknown = 221,
        [EnumMember]
        ArchiveDossier = 222,
        [EnumMember]
        ChapterTransitionStatus = 223,
        [EnumMember]
        DocumentTransitionStatus = 224,
        [EnumMember]
        SequenceTransitionStatus = 225,
        [EnumMember]
        ExportDossierAttribute = 226,
        [EnumMember]
        FunctionCall = 227,
        [EnumMember]
        WorkflowFile = 228,
        [EnumMember]
        CachingJob = 229,
        [EnumMember]
        CachingDocument = 230,
        [EnumMember]
        CachingFolder = 231,
        [EnumMember]
        CachingLog = 232,
        [EnumMember]
        DossierRepository = 233,
        [EnumMember]
        NonEctdDossier = 234,
        [EnumMember]
        DocumentDownload = 235,
        /// <summary>
        /// The download kinds of a dossier's submissions (all of them, or one).
        /// </summary>
        [EnumMember]
        ALLSUBMISSIONS = 236,
        /// <summary>
        /// This member is distinct from Submission (118) and from SubmissionKey, which equals
        /// Submission.
        /// </summary>
        [EnumMember]
        SUBMISSION = 237,
        /// <summary>
        /// A submission sent through the FDA ESG NextGen gateway.
        /// </summary>
        [EnumMember]
        SUBMISSION_GATEWAY_NEXT_GEN = 238
    }
}
