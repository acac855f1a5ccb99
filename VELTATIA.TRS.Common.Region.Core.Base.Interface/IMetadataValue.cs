/*
 * Contract for one stored metadata value backed by a VelvovoMetadatavalue model and its DataRow.
 * The value string is tied to a metadata name key and a sub-publication mapping key. It also
 * carries nullable hint product and hint source keys, an IsHidden flag and a LastUpdated time.
 * GetMetadataValue looks up a value string by its key.
 */
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data;
using System;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface IMetadataValue
    {
        Data.Domain.VelvovoMetadatavalue DataModel { get; set; }
        System.Data.DataRow DataRow { get; }
        long? MetadataValueKey { get; set; }
        long? MetadataNameKey { get; set; }
        long? SubPubMappingKey { get; set; }
        string Value { get; set; }
        long? HintProductKey { get; set; }
        long? HintSourceKey { get; set; }
        bool? IsHidden { get; set; }
        DateTime LastUpdated { get; set; }
        void InsertDb();
        void DeleteDb();
        void UpdateDb();
        Data.Domain.VelvovoMetadatavalue Data2Object(DataRow row);
        string GetMetadataValue(long metadataValueID);
    }
}
