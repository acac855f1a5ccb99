/*
 * Contract for a missing-data record backed by a VelvovoMissingdata model, naming a node and a
 * file under a sub-publication mapping key. CreateMissingData yields another instance, and the
 * usual insert, update, delete and DataRow conversion complete it.
 */
using VELTATIA.TRS.Common.Data.Interface;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IMissingData : INamedObject
    {
        IMissingData CreateMissingData();
        VelvovoMissingdata DataModel { get; set; }
        long? SubPubMappingKey { get; set; }
        long MissingDataKey { get; set; }
        string NodeName { get; set; }
        string FileName { get; set; }
        void InsertDb();
        void UpdateDb();
        void DeleteDb();
        VelvovoMissingdata Data2Object(DataRow row);
    }
}
