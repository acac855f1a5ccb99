namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>The dossier types a dossier is stored with, and the key an insert gives a dossier that already exists.</summary>
    public static class EntityConsts
    {
        public const string ECTD = "eCTD";
        public const string ECTD4 = "eCTD4";
        public const string EAEU = "EAEU";
        public const string NONE_ECTD = "Non-eCTD";

        public const long KEY_IS_EXIST = -1;
    }
}
