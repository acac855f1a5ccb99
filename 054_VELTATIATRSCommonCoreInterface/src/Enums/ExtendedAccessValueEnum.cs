namespace VELTATIA.TRS.Common.Core.Interface.Enums
{
    public enum ExtendedAccessValueEnum
    {
        /// <summary>
        /// Show is zero, so an unset Value reads as Show.
        /// </summary>
        Show,
        Hide
    }
}
