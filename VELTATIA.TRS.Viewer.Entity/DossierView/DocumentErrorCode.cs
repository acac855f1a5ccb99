namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    /// <summary>
    /// Document error code
    /// </summary>
    public enum DocumentErrorCode
    { 
        /// <summary>
        /// No error
        /// </summary>
        None = 0,

        /// <summary>
        /// The document is duplicated.
        /// </summary>
        Duplicated = 1,

        /// <summary>
        /// Document link reference is invalid.
        /// </summary>
        InvalidDocReference = 2,

        /// <summary>
        /// You does not have privileges to access document (dmObject)
        /// </summary>
        NotHavePriviledge = 3,

        /// <summary>
        /// The leaf has no error yet: the same value as None.
        /// </summary>
        Default = None,
        DuplicateFile = 4,
        InvalidLifeCycleDocument = 5,
        LCLeafNoPriviledge = 6,
        UndefinedDocument = 7,
        CannotAccessModule = 8,
        LifeCycleInvalid = 9
    }
}
