namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// Validation Export XML type
    /// </summary>
    public enum EValidationExportXMLType
    {
        /// <summary>
        /// Always create
        /// </summary>
        Alway,
        /// <summary>
        /// Never create
        /// </summary>
        None,
        /// <summary>
        /// Create if exists critical/serious/moderate errors
        /// </summary>
        Default
    }
}
