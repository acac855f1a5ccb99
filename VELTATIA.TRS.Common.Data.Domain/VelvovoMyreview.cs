namespace VELTATIA.TRS.Common.Data.Domain
{
    /// <summary>
    /// A review item for one user on one node; Fromuser is nullable and stays empty when no sender
    /// is recorded.
    /// </summary>
    public class VelvovoMyreview
    {
        public long ReviewKey { get; set; } // ReviewKey (Primary key)
        public long UserKey { get; set; } // UserKey
        public long NodeKey { get; set; } // NodeKey
        public long ProductKey { get; set; } // ProductKey
        public long? Fromuser { get; set; } // fromuser
        public string Comments { get; set; } // comments (length: 4000)

        // Foreign keys
        public virtual VelvovoUsergroup VelvovoUsergroup { get; set; } // FK_Velvovo_MyReview_Velvovo_UserGroup
    }
}
