/*
 * Groups string constants into nested classes: password setting names, and two parallel sets of
 * alert names. Nothing here runs logic; each value is only a literal string.
 */
namespace VELTATIA.TRS.Viewer.Entity.Security
{
    public class Constants
    {

        /// <summary>
        /// These are const, so their values are copied into calling assemblies at compile time, and
        /// a changed value takes effect only where callers are rebuilt.
        /// </summary>
        public class PasswordSettingsType
        {
            public const string MINIMUM_PASSWORD = "Minimum Password";
            public const string MAXIMUM_PASSWORD = "Maximum Password";
            public const string PASSWORD_EXPIRATION_DAYS = "Password Expiration";
            public const string COMBINE_ALPHA_NUMERIC = "Combine AlphaNum";
            public const string CONSECUTIVE_FAILURE = "Consecutive Failure";
            public const string PREVIOUS_PASSWORD = "Previous Passwords";
            public const string PASSWORD_SETTINGS = "Password Settings";
            public const string PASSWORD_EXPIRATION_WARNING_DAYS = "Password Expiry Warning";
        }

        /// <summary>
        /// Alert message type.
        /// </summary>
        public class MessageType
        {
            /// <summary>
            /// Same five names as MessageStyle, with each value being that class's value plus a
            /// -style suffix. For example, ERROR is error there and error-style here.
            /// </summary>
            public const string SUCCESS = "success-style";
            public const string ERROR = "error-style";
            public const string DEFAULT = "default-style";
            public const string WARNING = "warning-style";
            public const string REQUIRED = "required-style";
        }

        public class MessageStyle
        {
            /// <summary>
            /// Success
            /// </summary>
            public const string SUCCESS = "success";

            /// <summary>
            /// Error
            /// </summary>
            public const string ERROR = "error";

            /// <summary>
            /// Default
            /// </summary>
            public const string DEFAULT = "default";

            /// <summary>
            /// Warning
            /// </summary>
            public const string WARNING = "warning";

            /// <summary>
            /// Required
            /// </summary>
            public const string REQUIRED = "required";
        }
    }
}
