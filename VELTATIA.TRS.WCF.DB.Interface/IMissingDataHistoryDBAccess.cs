/*
 * Names the IRepository contract for VelvovoMissingdatahistory records and adds no members.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IMissingDataHistoryDBAccess : IRepository<VelvovoMissingdatahistory>
    {
    }
}
