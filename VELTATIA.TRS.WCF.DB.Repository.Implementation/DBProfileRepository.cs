/*
 * Exposes profile create, find, update and delete, plus region lookups, by forwarding each call to
 * the service through the inherited CallService. Each call passes the method's own name.
 */
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Implementation
{
    /// <summary>
    /// The validation profiles through IDBProfileService, one channel per call.
    /// </summary>
    public class DBProfileRepository : DBBaseRepository<IDBProfileServiceFactory, IDBProfileService>, IDBProfileRepository
    {
        /// <summary>
        /// Each member is an expression body that builds one lambda capturing its arguments and
        /// returns whatever CallService returns; nameof keeps the label in step if the method is
        /// renamed.
        /// </summary>
        public long? AddNew(ValProfile param) => CallService(nameof(AddNew), service => service.AddNew(param));

        public ValProfile Find(long param) => CallService(nameof(Find), service => service.Find(param));

        public long? Update(ValProfile param) => CallService(nameof(Update), service => service.Update(param));

        public long? Delete(long param) => CallService(nameof(Delete), service => service.Delete(param));

        public DataSet GetProfileByRegion(string region) => CallService(nameof(GetProfileByRegion), service => service.GetProfileByRegion(region));

        /// <summary>
        /// region and version are passed straight through, and no checks for null or empty strings
        /// happen in this class.
        /// </summary>
        public DataSet GetProfileByRegionAndVersion(string region, string version) =>
            CallService(nameof(GetProfileByRegionAndVersion), service => service.GetProfileByRegionAndVersion(region, version));
    }
}
