namespace VELTATIA.TRS.API.NeeS.Plugin.Business
{
    /// <summary>
    /// Names shared by the publishing objects.
    /// </summary>
    public static class ObjectUtility
    {
        /// <summary>
        /// The keys below a publication's property that hold a set of its settings.
        /// </summary>
        public static class CorePropertySets
        {
            public const string PubOptions = "PubOptions";
        }
    }
}
