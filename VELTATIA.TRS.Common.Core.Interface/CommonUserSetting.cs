namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Determines which value in the ICommonObservers collection to use.
    /// </summary>
    public enum CommonUserSetting
    {
        /// <summary>
        /// Selects which ICommonObservers value is read.
        /// </summary>
        LoginService,
        LoginUser,
        /// <summary>
        /// Property names read through the property service.
        /// </summary>
        DbWCFEndPoint,
        PdfConverterTuple,
        DataBase,
        DatabaseService,
        UserLogin
    }
}
