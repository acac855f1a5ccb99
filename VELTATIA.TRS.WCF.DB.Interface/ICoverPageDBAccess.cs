/*
 * Plain repository over IpubCoverpage records, adding nothing beyond IRepository.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ICoverPageDBAccess : IRepository<VELTATIA.TRS.Common.Data.Domain.IpubCoverpage>
    {
    }
}
