/*
 * Contract for a named metadata definition backed by a VelvovoMetadataname model and its DataRow.
 * Its key and the nullable ExplorerUse and SystemUse flags are settable. Besides insert, update
 * and delete, it can count all definitions and return them as an untyped CollectionBase.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IMetadataName : INamedObject
    {
        DataRow DataRow { get; }
        long? MetadataNameKey { get; set; }
        string DisplayName { get; }
        bool? ExplorerUse { get; set; }
        bool? SystemUse { get; set; }
        VelvovoMetadataname DataModel { get; set; }
        int CountAll();
        CollectionBase GetAll();
        void InsertDb();
        void UpdateDb();
        void DeleteDb();
        VelvovoMetadataname Data2Object(DataRow row);
    }
}
