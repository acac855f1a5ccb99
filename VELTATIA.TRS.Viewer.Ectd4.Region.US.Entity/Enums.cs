namespace VELTATIA.TRS.Viewer.Ectd4.Region.US.Entity
{
    public static class Enums
    {
        /// <summary>The kinds of dossier the caching tells apart by the DTD they are read with.</summary>
        public enum DTDDossierType
        {
            eCTD,
            eCTD4,
            EAEU
        }
    }
}
