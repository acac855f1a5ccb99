/*
 * Extends IRepository for IpubPublicationhistory with a DataSet query filtered by a long
 * actionCode.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IPublicationHistoryDBAccess : IRepository<IpubPublicationhistory>
    {
        DataSet GetAllPublicationHistoryInfo(long actionCode);
    }
}
