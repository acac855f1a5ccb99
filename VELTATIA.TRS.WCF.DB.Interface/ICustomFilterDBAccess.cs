/*
 * Custom filter CRUD: AddNew, Update and Delete return Int64?, and Find fetches one
 * EctdCustomfilter by key.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICustomFilterDBAccess
    {
        Int64? AddNew(EctdCustomfilter param);
        EctdCustomfilter Find(Int64 customfilterKey);
        Int64? Update(EctdCustomfilter param);
        Int64? Delete(Int64 param);
    }
}
