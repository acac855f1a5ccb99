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
        UnKnown = 2
    }
}
