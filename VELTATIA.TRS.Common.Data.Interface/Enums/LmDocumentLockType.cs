/*
 * Lock modes by value name; LOCK_WITH_VALUE_NAME is 0 and so the default.
 */
using System;

namespace VELTATIA.TRS.Common.Data.Interface.Enums
{
    [Serializable]
    public enum LmDocumentLockType
    {
        LOCK_WITH_VALUE_NAME,
        LOCK_WITH_VALUE_NAME_AND_STRING_VALUE_ONE,
        LOCK_WITH_VALUE_NAME_AND_STRING_VALUE_ZERO
    }
}
