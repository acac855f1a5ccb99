/*
 * Toc service with only AddNew, Update and Delete. Delete takes an Int64 key, the other two take
 * an IpubToc, and all three return Int64?.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.WCF.DB.Contract
{
    public interface IDBTocService : IDBService
    {
        Int64? AddNew(IpubToc param);
        Int64? Delete(Int64 param);
        Int64? Update(IpubToc param);
    }
}
