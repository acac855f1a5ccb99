/*
 * Declares add, delete, find and update for LmLinkrelationship records keyed by Int64, without
 * extending IRepository.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ILinkRelationshipDBAccess
    {
        Int64? AddNew(LmLinkrelationship param);
        Int64? Delete(Int64 param);
        LmLinkrelationship Find(Int64 param);
        Int64? Update(LmLinkrelationship param);
    }
}
