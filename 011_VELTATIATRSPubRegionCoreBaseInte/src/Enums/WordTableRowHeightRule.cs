namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums
{
    public enum WordTableRowHeightRule
    {
        /// <summary>
        /// How Word fixes a table row's height.
        /// </summary>
        Exact, AtLeast, Auto
    }
}
