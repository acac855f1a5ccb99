using System;
using System.Collections.Generic;
using System.Linq;
using AuditTrailCodeEnum = VELTATIA.TRS.Common.AuditTrail.Interface.Enums.AuditTrailCode;
using log4net;
using System.Reflection;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// Audit record whose additional info holds a dotted resource key, from which the numeric
    /// action code is derived.
    /// </summary>
    public class TrsHistory : History
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private int actionCode = 0;

        public int ActionCode { get { return this.actionCode; } set { this.actionCode = value; } }

        /// <summary>
        /// Same storage as AdditionalInfo; setting either changes both, but ActionCode is not
        /// recomputed.
        /// </summary>
        public string ResourceId { get { return this.AdditionalInfo; } set { this.AdditionalInfo = value; } }

        /// <summary>
        /// Starts as an empty list so callers never see null when no arguments are given.
        /// </summary>
        public IEnumerable<string> Arguments { get; private set; } = new List<string>();

        /// <summary>
        /// ZALVOLOR ç° Audit Trail Helper æ©å¶
        /// </summary>
        public TrsHistory(int? subjectType, string resourceId, params string[] resourceArgs)
            : base(string.Empty, default(long), subjectType ?? 0)
        {
            this.AdditionalInfo = resourceId;
            // Null and empty arguments are dropped; a null resourceArgs array throws here.
            this.Arguments = resourceArgs.Any() ? resourceArgs.Where(r => !string.IsNullOrEmpty(r)).ToList() : this.Arguments;
            // Computed once from the key; later edits to ResourceId leave it unchanged.
            ActionCode = this.GetActionCode(resourceId);
        }
        
        /// <summary>
        /// ZALVOLOR ç° Audit Trail Helper æ©å¶
        /// </summary>
        public TrsHistory(long subjectId, int subjectType, string resourceId, params string[] resourceArgs)
            : base(string.Empty, subjectId, subjectType)
        {
            this.AdditionalInfo = resourceId;
            this.Arguments = resourceArgs.Any() ? resourceArgs.Where(r => !string.IsNullOrEmpty(r)).ToList() : this.Arguments;
            ActionCode = this.GetActionCode(resourceId);
        }

        /// <summary>
        /// The kind of message of a record about a user's own action.
        /// </summary>
        public enum MessageType
        {
            INFORMATION = 0
        }

        /// <summary>
        /// A record about a user's own action: the subject is the user, the code the message kind.
        /// </summary>
        public TrsHistory(long userId, MessageType messageType, string resourceId, params string[] resourceArgs)
            : this(userId, (int)VELTATIA.TRS.Common.AuditTrail.Interface.Enums.SubjectType.INT_USER, resourceId, resourceArgs)
        {
            this.Code = messageType.ToString();
        }

        /// <summary>
        /// The subject type given as a long (callers cast their subject enums to long).
        /// </summary>
        public TrsHistory(long subjectId, long subjectType, string resourceId, params string[] resourceArgs)
            : this(subjectId, (int)subjectType, resourceId, resourceArgs)
        {
        }

        /// <summary>
        /// The user name with the subject type given as a long.
        /// </summary>
        public TrsHistory(string userName, long subjectId, long subjectType, string resourceId, params string[] resourceArgs)
            : this(userName, subjectId, (int)subjectType, resourceId, resourceArgs)
        {
        }

        /// <summary>
        /// ZALVOLOR ç° Audit Trail Helper æ©å¶
        /// </summary>
        public TrsHistory(string userName, long subjectId, int subjectType, string resourceId, params string[] resourceArgs)
            : base(string.Empty, subjectId, subjectType)
        {           
            this.AdditionalInfo = resourceId;
            // Set after the base constructor, so it replaces the empty default user name.
            this.UserName = userName;
            this.Arguments = resourceArgs.Any() ? resourceArgs.Where(r => !string.IsNullOrEmpty(r)).ToList() : this.Arguments;
            ActionCode = this.GetActionCode(resourceId);
        }

        /// <summary>
        /// ZALVOLOR ç° Audit Trail Helper æ©å¶
        /// </summary>
        public TrsHistory(long subjectId, int subjectType, string resourceId, bool isKeepEmptyArguments, params string[] resourceArgs)
            : base(string.Empty, subjectId, subjectType)
        {
            this.AdditionalInfo = resourceId;
            // When true, empty strings are kept as placeholders and only nulls are removed, so
            // argument positions hold.
            if(isKeepEmptyArguments)
                this.Arguments = resourceArgs.Any() ? resourceArgs.Where(r => r != null).ToList() : this.Arguments;
            else
                this.Arguments = resourceArgs.Any() ? resourceArgs.Where(r => !string.IsNullOrEmpty(r)).ToList() : this.Arguments;
            ActionCode = this.GetActionCode(resourceId);
        }

        /// <summary>
        /// Returns 0 for any key that does not map to an enum member, rather than throwing; a null
        /// key still throws.
        /// </summary>
        public int GetActionCode(string resourceId)
        {
            var resourceArr = resourceId.Split('.');
            // Needs at least three segments; extra segments after the third are ignored.
            if (resourceArr.Length < 3)
            {
               return 0;
            }

            if (resourceArr[0] != "AuditTrail")
            {
                return 0;
            }

            // Segments are joined without a separator, e.g. "AuditTrail.User.Create" gives
            // "UserCreate", matched case-insensitively.
            var actionCodeStr = resourceArr[1] + resourceArr[2];
            try
            {
                // A numeric string such as "12" also parses, even if no member has that value.
                var actionCodeEnum = (AuditTrailCodeEnum)System.Enum.Parse(typeof(AuditTrailCodeEnum), actionCodeStr, true);
                return System.Convert.ToInt32(actionCodeEnum);
            }
            catch (Exception ex)
            {
                // Parse failures are logged and fall through to 0.
                Log.Error("GetActionCode throw exception", ex);
            }
            return 0;
        }
    }
}
