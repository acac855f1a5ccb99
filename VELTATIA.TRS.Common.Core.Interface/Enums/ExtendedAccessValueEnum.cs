namespace VELTATIA.TRS.Common.Core.Interface.Enums
{
    public enum ExtendedAccessValueEnum
    {
        /// <summary>
        /// Show is zero, so an unset Value reads as Show.
        /// </summary>
        Show,
        Hide,
        /// <summary>Shown again for the security object although a group hides it.</summary>
        Allow,
        /// <summary>Hidden from the security object.</summary>
        Deny,
        /// <summary>Set on the security object itself (not through a group).</summary>
        Explicit,
        /// <summary>No extended access entry holds the node.</summary>
        NotAvailable
    }
}
