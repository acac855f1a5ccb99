/*
 * Declares one named metadata value that belongs to a node group, with its DataRow, sort order,
 * data model and the repository exposed for storing it through insert, update and delete.
 */
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IEctdMetadata
    {
        IDBEctdMetaDataRepository DBEctdMetaDataRepository { get; }
        DataRow DataRow { get; }
        /// <summary>
        /// The key, the node group key and the sort order are nullable, so code that reads them
        /// must check HasValue first.
        /// </summary>
        long? MetadataKey { get; set; }
        string MetadataName { get; set; }
        string MetadataValue { get; set; }
        long? NodeGroupKey { get; set; }
        double? SortOrder { get; set; }
        Common.Data.Domain.EctdMetadata DataModel { get; set; }
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        Common.Data.Domain.EctdMetadata Data2Object(DataRow row);
    }
}
