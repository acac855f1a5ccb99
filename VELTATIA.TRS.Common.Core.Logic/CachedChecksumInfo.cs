using System;
using System.Diagnostics.CodeAnalysis;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic
{
    /// <summary>
    /// Holds a rendition file's checksum together with its length, creation time and last write
    /// time, persisted by rendition key.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class CachedChecksumInfo : IdObject, ICachedChecksumInfo
    {

        /// <summary>
        /// Unity Injected <see cref="ICachedChecksumInfo"/> implementation
        /// </summary>
        [Dependency]
        public Func<ICachedChecksumInfo> CreateCachedChecksumInfo { get; set; }

        /// <summary>
        /// Gets or sets the service helper used to create services for this object.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Gets the endpoint name for database operations from the service helper's property service.
        /// </summary>
        protected string DbEndPointName => GetServiceHelper().PropertyService.GetProperty(CommonUserSetting.PdfConverterTuple.ToString(), string.Empty);

        /// <summary>
        /// Gets or sets the function used to retrieve the repository for accessing cached checksum
        /// information from the database.
        /// </summary>
        [Dependency]
        public Func<IDBCachedChecksumRepository> GetDBCachedChecksumRepository { get; set; }

        /// <summary>
        /// DMS rendition ID
        /// </summary>
        public long? DmsRenditionKey { get => DataModel.DmsRenditionKey; set => DataModel.DmsRenditionKey = value ?? 0; }

        /// <summary>
        /// Creation time
        /// </summary>
        public DateTime? CreationTime { get => DataModel.CreationTime; set => DataModel.CreationTime = value; }

        /// <summary>
        /// Last write time
        /// </summary>
        public DateTime? LastWriteTime { get => DataModel.LastWriteTime; set => DataModel.LastWriteTime = value; }

        /// <summary>
        /// File length
        /// </summary>
        public long? Length { get => DataModel.Length; set => DataModel.Length = value ?? 0; }

        /// <summary>
        /// File checksum
        /// </summary>
        public string Checksum { get => DataModel.Checksum; set => DataModel.Checksum = value; }

        /// <summary>
        /// Insert CachedChecksumInfo in DB
        /// </summary>
        public void InsertDb()
        {
            // A null result from AddNew makes this cast throw, unlike AttributeMapping, which
            // falls back to 0.
            ID = (long)GetDBCachedChecksumRepository().AddNew(this.DataModel);
        }

        /// <summary>
        /// Delete CachedChecksumInfo from DB
        /// </summary>
        public void DeleteDb()
        {
            // The delete goes by ID, not by rendition key, so ID must already hold the stored
            // row's key.
            GetDBCachedChecksumRepository().Delete(ID);
        }

        /// <summary>
        /// Update CachedChecksumInfo from DB
        /// </summary>
        public void UpdateDb()
        {
            GetDBCachedChecksumRepository().Update(this.DataModel);
        }

        /// <summary>
        /// Convert row into model
        /// </summary>
        /// <param name="row"><see cref="System.Data.DataRow"/></param>
        /// <returns>Returns model object</returns>
        public VelvovoCachedchecksum Data2Object(System.Data.DataRow row)
        {
            // There is no catch here, so a conversion failure reaches the caller.
            return row.ConvertToModel<VelvovoCachedchecksum>();
        }

        /// <summary>
        /// Get the cached rendition object
        /// </summary>
        /// <param name="dmsRendition"><see cref="IDmsRendition"/></param>
        /// <returns><see cref="ICachedChecksumInfo"/></returns>
        public ICachedChecksumInfo GetCachedChecksumInfo(IDmsRendition dmsRendition)
        {
            // dmsRendition must not be null; the lookup uses its ID as the rendition key.
            var data = GetDBCachedChecksumRepository().GetCachedChecksumByRenditionKey(dmsRendition.ID);

            if (data is not null)
            {
                // The result is a new instance from the factory, so it carries injected
                // dependencies and this instance stays unchanged.
                var cachedChecksumInfo = CreateCachedChecksumInfo();
                cachedChecksumInfo.DataModel = data;
                return cachedChecksumInfo;
            }
            // Null means no cached entry exists for this rendition.
            return null;
        }

        /// <summary>
        /// The model starts non-null so the pass-through properties work before any load;
        /// DmsRenditionKey and Length store 0 when set to null.
        /// </summary>
        public VelvovoCachedchecksum DataModel { get; set; } = new VelvovoCachedchecksum();
    }
}
