/*
 * Declares add, update and delete for IpubTab records keyed by long; there is no find.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ITabDBAccess
    {
        Nullable<long> AddNew(IpubTab param);
        Nullable<long> Delete(long param);
        Nullable<long> Update(IpubTab param);
    }
}
