/*
 * Domain connection settings keyed by alias; logon type, port and retry count are nullable, so
 * null means not set rather than zero.
 */
namespace VELTATIA.TRS.Common.Core.Interface.Models
{
    public class UserDomainModel
    {
        public string Protocol { get; set; }
        public string FullDomain { get; set; }
        public string Alias { get; set; }
        public string OldAlias { get; set; }
        public string ServerName { get; set; }
        public int? LogonType { get; set; }
        public uint? PortNumber { get; set; }
        public int? MaxRetry { get; set; }
    }
}
