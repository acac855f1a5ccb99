using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum ErrorType
    {
        /// <summary>
        /// As the first member, Error has value 0, so default(ErrorType) is Error.
        /// </summary>
        Error,
        Information,
        OkButRetrySkip,
        Internal,
        Warning,
        Info,
        Imi,
        Severe,
        ERROR,
        Warn,
        Success,
        /// <summary>
        /// Values follow declaration order, so reordering members changes their numbers.
        /// </summary>
        None
    }
}
