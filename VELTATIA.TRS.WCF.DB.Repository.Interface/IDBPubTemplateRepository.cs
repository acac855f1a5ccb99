/*
 * Declares IpubTemplate access with add and update. On the same long key it has a nullable-long
 * Delete and a separate bool Remove. It also reads renditions by template type and templates by
 * arrays of keys.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBPubTemplateRepository : IDBAccess, IDisposable
    {
        long? AddNew(IpubTemplate param);
        long? Delete(long param);
        DataSet GetRelatedDmsRenditionsOfTemplatesByTemplateType(long type);
        long? Update(IpubTemplate param);
        DataSet GetTemplateByIds(long[] keys);
        /// <summary>
        /// type defaults to 1 when the caller omits it.
        /// </summary>
        DataSet GetTemplateAndRenditionByIds(long[] keys, long type = 1);
        bool Remove(long param);
    }
}
