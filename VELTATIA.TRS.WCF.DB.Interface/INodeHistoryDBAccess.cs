/*
 * Names the IRepository contract for IpubNodehistory records and adds no members.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface INodeHistoryDBAccess : IRepository<IpubNodehistory>
    {
    }
}
