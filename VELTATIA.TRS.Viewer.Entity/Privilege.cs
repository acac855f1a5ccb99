namespace VELTATIA.TRS.Viewer.Entity
{

    /// <summary>
    /// Privilege Description 
    /// </summary>
    public enum Privilege
    {
        /// <summary>
        /// System Privilege only for reuse privilege
        /// </summary>
        Inherit = 0,
        /// <summary>
        /// System Privilege If the permission of Team Common &lt; User: Hide
        /// If user is admin, Show control Wallpaper Report
        /// </summary>
        None = 1,
        /// <summary>
        /// System Privilege if the permission of Team Common &lt; User: Disable
        /// </summary>
        Read = 2,
        /// <summary>
        /// Privileges are ordered by value, and the existing comments compare a team permission
        /// against User with less-than, so new levels must keep the numeric order meaningful.
        /// </summary>
        Modify = 3,
        /// <summary>
        /// User can changes the document type of TMF view
        /// </summary>
        EditTMFView = 4,
        /// <summary>
        /// Admin privilege
        /// In Repository management
        /// </summary>
        DeleteTMFView = 5,
        FULL_CONTROL = 6
    }

}
