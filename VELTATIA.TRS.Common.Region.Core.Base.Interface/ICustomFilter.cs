/*
 * Declares a saved custom filter that has a user key, ICH and regional keys and a public flag, can
 * be looked up by filter key or listed per user, and is stored through its EctdCustomfilter data
 * model.
 */
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ICustomFilter : INamedObject
    {
        long UserKey { get; set; }
        long ICHKey { get; set; }
        long RegionalKey { get; set; }
        bool IsPublic { get; set; }
        EctdCustomfilter DataModel { get; set; }
        /// <summary>
        /// Returns an ICustomFilter for the key, so one instance can load a different filter than
        /// itself.
        /// </summary>
        ICustomFilter GetCustomFilter(long filterKey);
        CollectionBase GetCustomFilters(long userKey);
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        EctdCustomfilter Data2Object(DataRow row);
    }
}
