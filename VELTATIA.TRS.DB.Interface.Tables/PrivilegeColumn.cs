namespace VELTATIA.TRS.DB.Interface.Tables
{
    /// <summary>
    /// Privilege definitions
    /// </summary>
    public class PrivilegeColumn
    {
        /// <summary>
        /// Holds only the privilege column name.
        /// </summary>
        public const string Privilege = "Privilege";
    }
}
