namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A privilege by enum type and member name (for example AccessPrivileges and one of its
    /// names); or, for the hasAuthorized check, a command name (Functionality) and its parameters.
    /// </summary>
    public class PrivilegeModel
    {
        public string PrivilegeType { get; set; }
        public string PrivilegeKey { get; set; }
        public string Functionality { get; set; }
        public string[] Parameters { get; set; }
    }
}
