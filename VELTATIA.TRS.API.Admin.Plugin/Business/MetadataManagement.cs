using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VELTATIA.TRS.API.Admin.Plugin.Models;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using MetaData = VELTATIA.TRS.Common.Core.Logic.MetaData;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Package.Interface;
using Unity;
using System.Reflection;
using System.Xml.Serialization;
using log4net;

namespace VELTATIA.TRS.API.Admin.Plugin.Business
{
    public class MetadataManagement : BaseAdminLogic
    {
        /// <summary>
        ///     The log.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private string METADATA_MANAGEMENT_FILE = "MetadataManagement.xml";

        [Dependency]
        public Func<IMetaData> GetMetaData { get; set; }

        [Dependency]
        public Lazy<ITrsApplication> TrsApplicationService { get; set; }

        [Dependency]
        public Lazy<IResourceService> GetResourceService { get; set; }

        [Dependency]
        public Func<MetaData> GetMetaDataInstance { get; set; }

        protected MetaData MetaDataService
        {
            get
            {
                if (_metadata == null && this.GetMetaDataInstance != null)
                {
                    _metadata = GetMetaDataInstance();
                }

                return _metadata;
            }
        }

        private MetaData _metadata;

        public void Dispose()
        {
            this.TrsApplicationService = null;
            this.GetResourceService = null;
        }

        public Task<Models.MetaData> CreateMetadataMaster(string mdName, string mdValue)
        {
            try
            {
                var mdMaster = new MetadataMaster(mdName, mdValue);
                long? newkey = MetaDataService.AddNewMetadataValue(mdMaster);

                var retMdMaster = MetaDataService.GetMetadataValueById(newkey.Value);
                return Task.FromResult(MetadataMaster2MetaData(retMdMaster));
            }
            catch (Exception ex)
            {
                Log.Error("CreateMetadataMaster throws exception", ex);
                throw;
            }
        }

        public Task<IEnumerable<DescriptiveObject>> LoadMetadataName()
        {
            IEnumerable<DescriptiveObject> descriptiveObjects = Enumerable.Empty<DescriptiveObject>();

            try
            {
                var descriptiveObjectsList = new List<DescriptiveObject>();

                var filePath = "";
                if (!Path.IsPathRooted(METADATA_MANAGEMENT_FILE))
                {
                    filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, METADATA_MANAGEMENT_FILE);
                }
                using (var sr = new StreamReader(filePath))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(MetadataManagementModel[]), new XmlRootAttribute("Metadata-Management"));
                    var loadedObjects = xs.Deserialize(sr) as MetadataManagementModel[];

                    foreach (var obj in loadedObjects)
                    {
                        descriptiveObjectsList.Add(new DescriptiveObject
                        {
                            Name = obj.Name,
                            OldType = obj.OldType,
                            Description = obj.Description,
                        });
                    }
                }


                descriptiveObjects = descriptiveObjectsList.OrderBy(x => x.OldType).ThenBy(x => x.Description).ToArray();
            }
            catch (Exception ex)
            {
                Log.Error("LoadMetadataName throws exception", ex);
                throw;
            }

            return Task.FromResult(descriptiveObjects);
        }

        public Task<IEnumerable<Models.MetaData>> LoadMetadataValues(string name)
        {
            IEnumerable<Models.MetaData> MetaDataList = Enumerable.Empty<Models.MetaData>();

            try
            {
                var metadataCollection = MetaDataService.GetMetadataCollection(name);
                var metaData = metadataCollection as MetaDataCollection;
                var metaList = new List<Models.MetaData>();
                foreach (IMetaData mdCollection in metaData)
                {
                    var mdata = new Models.MetaData ()
                    {
                        Id = mdCollection.ID,
                        MetadataName = mdCollection.Name,
                        MetadataValue = mdCollection.Value,
                        IsHidden = mdCollection.IsHidden,
                    };

                    metaList.Add(mdata);
                }
                MetaDataList = metaList;
            }
            catch (Exception ex)
            {
                Log.Error("LoadMetadataValues throws exception", ex);
                throw;
            }

            return Task.FromResult(MetaDataList);
        }

        public Task<bool> UpdateMetadataValue(Models.MetaData changedData)
        {
            try
            {
                var metadataCollection = MetaDataService.GetMetadataCollection(changedData.MetadataName);
                var metaData = metadataCollection as MetaDataCollection;
                if (changedData != null)
                {
                    var updatedMete = metaData.Cast<IMetaData>().FirstOrDefault(x => x.ID == changedData.Id);
                    if (updatedMete != null)
                    {
                        updatedMete.IsHidden = changedData.IsHidden;
                        updatedMete.Value = changedData.MetadataValue;
                        updatedMete.UpdateMetadataValueById(updatedMete.IsHidden, updatedMete.Value, updatedMete.ID);
                    }
                }

                return Task.FromResult(true);

            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("UpdateMetadataValue threw exception: ", ex);
                }
                throw;
            }
        }

        public Task<bool> DeleteMetadataValue(long metadataKey)
        {
            try
            {
                var mdMaster = MetaDataService.GetMetadataValueById(metadataKey);

                if (mdMaster != null)
                {
                    MetaDataService.DeleteMetadataValue(mdMaster.MetaDataKey);
                }
                
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                if (Log.IsErrorEnabled)
                {
                    Log.Error("DeleteMetadataValue threw exception: ", ex);
                }
                throw;
            }
        }

        private Models.MetaData MetadataMaster2MetaData(MetadataMaster mdMaster)
        {
            return new Models.MetaData
            {
                Id = mdMaster.MetaDataKey,
                MetadataName = mdMaster.MetaDataName,
                MetadataValue = mdMaster.MetaDataValue,
                IsHidden = Convert.ToBoolean(mdMaster.IsHidden.Value),
                IsDeleted = mdMaster.IsDeleted,
            };
        }
    }
}
