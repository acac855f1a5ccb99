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
        Invalid = 4,
        /// <summary>
        /// The process types by the names the import engine gives them from the file name, and
        /// by the product release names the import dialog shows.
        /// </summary>
        XmlImport = Ectd,
        IxpImport = Ixp,
        Ixp3Import = Ixp3,
        None = Invalid,
        eCTD = Ectd,
        VELVOVO20 = Ixp,
        VELVOVO30 = Ixp3,
        VELVOVO30Template = Ixp3Template,
        /// <summary>
        /// How an IXP3 import treats the publication: adds to it, creates it, creates it with new
        /// version ids and versions, or updates it.
        /// </summary>
        Append = 5,
        Create = 6,
        Create_New_Version_IDs_And_Versions = 7,
        Update = 8
    }
}
