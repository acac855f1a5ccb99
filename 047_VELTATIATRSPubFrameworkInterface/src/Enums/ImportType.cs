namespace VELTATIA.TRS.Pub.Framework.Interface.Enums
{
    /// <summary>
    /// Identify the import process type.
    /// </summary>
    public enum ImportType
    {
        /// <summary>
        /// eCTD.
        /// </summary>
        Ectd = 0,

        /// <summary>
        /// IXP.
        /// </summary>
        Ixp = 1,

        /// <summary>
        /// IXP3.
        /// </summary>
        Ixp3 = 2,

        /// <summary>
        /// IXP3 XML that describes a publication template.
        /// </summary>
        Ixp3Template = 3,

        /// <summary>
        /// Indicates that the import process could not be performed.
        /// </summary>
        Invalid = 4
    }
}
