namespace VELTATIA.TRS.Common.Core.Interface.Constants
{
    /// <summary>
    /// Constains the values of the registry keys used in the domain currently selected
    /// and being used in TRS
    /// </summary>
    public class DomainRegistryKeys
    {
        /// <summary>
        /// The selected domain's full domain name
        /// </summary>
        public const string FullDomain = "FullDomain";

        /// <summary>
        /// Used http protocol in connecting to the DMS wcf service
        /// </summary>
        public const string Protocol = "Protocol";

        /// <summary>
        /// The logon type used in connecting to the DMS wcf service
        /// </summary>
        public const string LogonType = "LogonType";

        /// <summary>
        /// Domain setting on the maximum number of retries before throwing an error
        /// </summary>
        public const string MaxRetry = "MaxRetry";

        /// <summary>
        /// The port number used in connecting to Documentum DMS
        /// </summary>
        public const string PortNumber = "PortNumber";

        /// <summary>
        /// The server name of the users domain connection
        /// </summary>
        public const string ServerName = "ServerName";
    }

}
