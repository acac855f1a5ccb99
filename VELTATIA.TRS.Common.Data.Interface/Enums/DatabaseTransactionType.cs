/*
 * Transaction kinds numbered 0 to 3 in order; Write is 0.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum DatabaseTransactionType
    {
        Write,
        Automatic,
        Transactional,
        SaveProperties
    }
}
