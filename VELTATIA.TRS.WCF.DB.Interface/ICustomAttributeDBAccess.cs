/*
 * Write-only custom attribute access: AddNew and Update take an EctdCustomattribute, and Delete
 * takes its key.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICustomAttributeDBAccess
    {
        Int64? AddNew(EctdCustomattribute param);
        Int64? Update(EctdCustomattribute param);
        Int64? Delete(Int64 param);
    }
}
