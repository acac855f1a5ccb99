/*
 * Loads the attribute mappings for a DMS file. The main product's mapping list is fetched from one
 * injected service and handed, together with the file, to the mapping logic from a second injected
 * service. The load itself runs on a thread-pool task.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using IAttributeMapping = VELTATIA.TRS.Common.Core.Interface.IAttributeMapping;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Attribute Mapping - Attach Content - Settings
    /// </summary>
    public class AttributeMapping : IDisposable
    {
        #region -- Properties --

        ///<summary>
        /// Function to retreive the AttributeMapping object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<IAttributeMapping> GetAttributeMapping
        {
            get;
            set;
        }

        ///<summary>
        /// Function to retreive the IMapping object of eMPWIN.
        ///</summary>
        [Dependency]
        public Func<IMapping> GetMappingLogic
        {
            get;
            set;
        }

        #endregion -- Properties --

        #region -- Methods --
        public async Task<Hashtable> GetMappingFromFile(DmsFile dmsFile)
        {
            // A null file yields an empty table without calling either factory.
            if (dmsFile == null)
                return new Hashtable();

            // The list is fetched on the calling thread, and only the mapping load moves to the
            // thread pool.
            var mappingList = this.GetAttributeMapping().GetAttributeMappingList(TrsProducts.Main);
            IMapping mappingLogic = GetMappingLogic();
            return await Task.Run(() => mappingLogic.LoadAttributeMappings(mappingList, dmsFile));
        }

        public void Dispose()
        {
        }
        #endregion -- Methods --
    }
}
