/*
 * Names the IRepository contract for IpubVAudittrail records and adds no members of its own.
 */
using System;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IPubVAuditTrailDBAccess : IRepository<IpubVAudittrail>
    {
    }
}
