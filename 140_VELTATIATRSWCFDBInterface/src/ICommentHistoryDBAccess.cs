using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICommentHistoryDBAccess
    {
        long? AddNew(VELTATIA.TRS.Common.Data.Domain.EctdCommenthistory param);
        EctdCommenthistory Find(long param);
        long? Update(EctdCommenthistory param);
        long? Delete(long param);
    }
}
