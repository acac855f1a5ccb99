namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// For enum updates, also update RIDocument GetPrivilege
    /// </summary>
    public enum ItemPrivilege
    {
        /// <summary>
        /// Default, when Instantiated - no privs.
        /// </summary>
        None = -1,

        /// <summary>
        /// No privs for NEW ADD, PROPERTIES.
        /// </summary>
        Read = 0,

        /// <summary>
        /// Publish privs. Allows ADD, but not PROPS. User can only add new files and edit marshalling and metadata.
        /// </summary>
        Publish = 1,

        /// <summary>
        /// Edit privs - ADD and PROPS, except for MODIFY button.
        /// </summary>
        Modify = 2,

        /// <summary>
        /// Edit privs. Allows ADD, PROPS and MODIFY.
        /// </summary>
        Delete = 3
    }
}
