/*
 * Extends IRepository for IpubTemplate with batch DataSet queries over an array of keys.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Objects;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface IPubTemplateDBAccess : IRepository<IpubTemplate>
    {
        DataSet GetTemplateByIds(long[] keys);
        /// <summary>
        /// type defaults to 1 when the caller omits it.
        /// </summary>
        DataSet GetTemplateAndRenditionByIds(long[] keys, int type = 1);
    }
}
