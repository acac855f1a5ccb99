/*
 * Common shapes for Vault responses. VaultBase holds the status, message and error list that every
 * derived response inherits, and its CheckResponse turns a failed status into an exception. The
 * remaining types are simple label/value lists, session data and connection settings read or
 * filled elsewhere.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Xml.Serialization;
using log4net;

namespace VELTATIA.TRS.Viewer.Entity.TortenexVault
{
    public class VaultBase
    {
        /// <summary>
        /// One static logger, named after VaultBase, serves every instance of every derived
        /// response type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(VaultBase));
        public string ResponseStatus { get; set; }
        public string ResponseMessage { get; set; }

        /// <summary>
        /// Read only by CheckResponse, and only when the status is neither SUCCESS nor WARNING.
        /// </summary>
        public VaultError[] errors { get; set; }

        /// <summary>
        /// Either returns true or throws; it never returns false, so a caller's false branch is
        /// unreachable.
        /// </summary>
        public bool CheckResponse()
        {
            var result = false;
            // An ordinal, case-sensitive comparison: success in lower case, or a null status, goes
            // to the failure branch.
            if (ResponseStatus == "SUCCESS" || ResponseStatus == "WARNING")
                result = true;
            else
            {
                StringBuilder sbError = new StringBuilder();
                if (this.errors != null)
                {
                    foreach (VaultError innerError in this.errors)
                    {
                        // An entry with Type X and Message Y adds Error:X Description:Y followed
                        // by CRLF, one line per entry.
                        sbError.AppendFormat("Error:{0} Description:{1}\r\n", innerError.Type, innerError.Message);
                    }
                }
                var errorMessage = sbError.ToString();
                Log.Error("Error in response. " + errorMessage);
                // When errors is null, the thrown Exception carries an empty message, and the log
                // line holds only its fixed prefix.
                throw new Exception(errorMessage);
            }
            return result;
        }
    }

    public class VaultClassifications : VaultBase
    {
        public List<VaultClassification> Classifications { get; set; }
    }

    public class VaultClassification
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class VaultConfiguration
    {
        public string EndPoint { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
    }

    public class VaultError
    {
        public string Type { get; set; }
        public string Message { get; set; }
    }

    public class Vaultid
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class VaultSelectedValues
    {
        public List<VaultType> SelectedTypes { get; set; }
        public List<VaultSubType> SelectedSubTypes { get; set; }
        public List<VaultClassification> SelectedClassifications { get; set; }
    }
    public class VaultSession : VaultBase
    {
        public string SessionId { get; set; }
        public long UserId { get; set; }
        public List<Vaultid> VaultIds { get; set; }
        public long VaultId { get; set; }
    }

    public class VaultSubTypes : VaultBase
    {
        public List<VaultSubType> SubTypes { get; set; }
    }

    public class VaultSubType
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }

    public class VaultTypes : VaultBase
    {
        public List<VaultType> Types { get; set; }
    }

    public class VaultType
    {
        public string Label { get; set; }
        public string Value { get; set; }
    }
}
