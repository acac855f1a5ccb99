using VELTATIA.TRS.API.Core.Business;
using VELTATIA.TRS.API.eCTD.Plugin.Business.Fdrd.Metadata;
using VELTATIA.TRS.API.eCTD.Plugin.Models;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;
using Unity;
using MetaDataCollection = VELTATIA.TRS.Common.Core.Logic.MetaDataCollection;

namespace VELTATIA.TRS.API.eCTD.Plugin.Business
{
    /// <summary>
    /// Reads the configured vaults from the executable's configuration file and reads and writes
    /// the vault, product and application choices that are stored as metadata on a submission's
    /// regional node group.
    /// </summary>
    public class TortenexMetadataService : IDisposable
    {

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private List<DocbaseEntry> _volumes = new List<DocbaseEntry>();

        private FdrdMetadataVariable _fdrdMetadataVariable = new FdrdMetadataVariable();
        [Dependency]
        public Func<TortenexQuery> GetTortenexQuery { get; set; }
        [Dependency]
        public Func<string, int, string, bool, string, string, bool, DocbaseEntry> CreateDocbaseEntry { get; set; }

        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaData { get; set; }

        [Dependency]
        public Lazy<Application> GetApplication { get; set; }

        public void Dispose()
        {
        }

        /// <summary>
        /// Retrieves XmlElement in Xml tag
        /// </summary>
        /// <returns>XmlElement containing section in Xml tag</returns>
        public XmlElement GetSection()
        {
            // Open App.Config of executable
            string configfilepath = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath;

            // Get specified section
            var config = new XmlDocument();
            // This loads the configuration file itself as XML, so the section is read as raw
            // elements. It is not a registered configuration section.
            config.Load(configfilepath);
            // Returns null when the root has no TortenexVaults child. GetVolumes then returns the
            // list it already holds.
            return (XmlElement)config.DocumentElement["TortenexVaults"];
        }
        /// <summary>
        /// Determine should show metaData
        /// </summary>
        public async Task<bool> IsShow()
        {
            var volumes = await GetVolumes();
            // True only when at least one vault has metadataEnable=true.
            if (volumes == null || volumes.Count <= 0)
            {
                return await Task.FromResult(false);
            }
            return await Task.FromResult(true);
        }

        public async Task<List<DocbaseEntry>> GetVolumes()
        {
            var xmlSection = GetSection();
            if (xmlSection is null)
            {
                return await Task.FromResult(_volumes);
            }
            var docbaseElements = xmlSection.SelectNodes("add");
            _volumes = new List<DocbaseEntry>();
            foreach (XmlElement element in docbaseElements)
            {
                //docbase value; position; settings 
                string[] elements = element.GetAttribute("value").Split(';');
                bool showMetaDataSection = false;
                bool retrieveOnDemand = true;
                bool isMetadataOnlyAndReadonly = true;
                // Settings are optional. Without a third part, metadataEnable stays false and the
                // vault is skipped.
                if (elements.Length > 2)
                {
                    foreach (var setting in elements[2].Split(","))
                    {
                        // Pairs that do not split into exactly two parts, or whose value is not a
                        // boolean, are ignored. Key names are matched case-sensitively.
                        var setArray = setting.Split("=");
                        if (setArray.Length == 2)
                        {
                            var key = (setArray[0] ?? string.Empty).Trim();
                            if (bool.TryParse((setArray[1] ?? string.Empty).Trim(), out bool result))
                            {
                                if ((key.Equals("metadataEnable", StringComparison.Ordinal)))
                                {
                                    showMetaDataSection = result;
                                }
                                else if ((key.Equals("retrieveOnDemand", StringComparison.Ordinal)))
                                {
                                    retrieveOnDemand = result;
                                }
                                else if ((key.Equals("tortenexMetadataOnly", StringComparison.Ordinal)))
                                {
                                    isMetadataOnlyAndReadonly = result;
                                }
                            }
                        }
                    }
                }
                if (showMetaDataSection)
                {
                    var docbaseentry = CreateDocbaseEntry("", 0, elements[0], isMetadataOnlyAndReadonly, "",
                        "", retrieveOnDemand);
                    // Entries are added to the instance's list. Each call rebuilds the list from
                    // the configuration.
                    _volumes.Add(docbaseentry);
                }
            }
            return await Task.FromResult(_volumes);
        }

        public IEnumerable<IDictionary<string, object>> GetProductFamilies(string vol, bool bResetCache = false)
        {
            using (IDmsRepository dmsRepository = GetTortenexQuery().GetDmsRepository())
            {
                Dictionary<string, string> dmsArgs = new Dictionary<string, string>();
                dmsArgs["volumeName"] = vol;
                dmsArgs["templateName"] = "product_family";
                // The flag is sent as the text "True" or "False".
                dmsArgs["resetCache"] = bResetCache.ToString();
                var retVal = new List<IDictionary<string, object>>();
                var result = dmsRepository.PerformBatchTask("GetDataByMetadataTemplate", dmsArgs);
                if (result.ContainsKey("data"))
                {
                    // The "_all_" choice is put first, and only when the store returned data.
                    // Otherwise the list is empty.
                    retVal.Add(new Dictionary<string, object>() { { "Id", "_all_" }, { "Description", "[ALL]" } });
                    var data = result["data"] as IEnumerable<IDictionary<string, object>>;
                    retVal.AddRange(data);
                }
                return retVal;
            }
        }
        public IEnumerable<IDictionary<string, object>> GetApplicationByProductFamily(string vol, string productCode)
        {
            using (IDmsRepository dmsRepository = GetTortenexQuery().GetDmsRepository())
            {
                Dictionary<string, string> dmsArgs = new Dictionary<string, string>();
                dmsArgs["volumeName"] = vol;
                dmsArgs["templateName"] = "application";
                dmsArgs["ProductFamily"] = productCode;
                var retVal = new List<IDictionary<string, object>>();
                var result = dmsRepository.PerformBatchTask("GetDataByMetadataTemplate", dmsArgs);
                if (result.ContainsKey("data"))
                {
                    // The store's data is returned as is, with no "_all_" choice added.
                    return result["data"] as IEnumerable<IDictionary<string, object>>;

                }
                return retVal;
            }
        }

        public async Task<FirstDocInfo> GetSubmissionConfig(long appKey, string submissionNumber)
        {
            var ret = new FirstDocInfo();
            var application = await GetApplication.Value.GetApplication(appKey, true, null, false, false, false);
            // Throws if submissionNumber is not an integer. An unknown submission yields an empty
            // FirstDocInfo.
            var submission = application.GetSubmission(Int32.Parse(submissionNumber));
            if (submission != null)
            {
                var MetaDataCollection = submission.RegionalNodeGroup.Properties as MetaDataCollection;
                ret.DocbaseName = MetaDataCollection?.GetMetaDataValue(_fdrdMetadataVariable.Docbase);
                ret.ProductCode = MetaDataCollection?.GetMetaDataValue(_fdrdMetadataVariable.ProductCode);
                ret.ApplicationNumberCode = MetaDataCollection?.GetMetaDataValue(_fdrdMetadataVariable.ApplicationNumberCode);
            }
            return ret;
        }

        public async Task SaveSubmissionConfig(long appKey, string submissionNumber, FirstDocInfo selectedInfo)
        {
            var application = await GetApplication.Value.GetApplication(appKey, true, null, false, false, false);
            var submission = application.GetSubmission(Int32.Parse(submissionNumber));
            if (submission != null)
            {
                // All three entries are removed before any is saved. Each SaveMetadata call then
                // creates a new entry with the given order, and a null value leaves that entry
                // absent.
                DeleteMetadata(submission.RegionalNodeGroup, _fdrdMetadataVariable.Docbase);
                DeleteMetadata(submission.RegionalNodeGroup, _fdrdMetadataVariable.ProductCode);
                DeleteMetadata(submission.RegionalNodeGroup, _fdrdMetadataVariable.ApplicationNumberCode);
                SaveMetadata(submission.RegionalNodeGroup, _fdrdMetadataVariable.Docbase, selectedInfo.DocbaseName, 1);
                SaveMetadata(submission.RegionalNodeGroup, _fdrdMetadataVariable.ProductCode, selectedInfo.ProductCode, 2);
                SaveMetadata(submission.RegionalNodeGroup, _fdrdMetadataVariable.ApplicationNumberCode, selectedInfo.ApplicationNumberCode, 3);
            }
        }

        private void DeleteMetadata(INodeGroup nodeGroup, string metadataName)
        {
            var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
            var metaData = metaDataCollection.GetMetaData(metadataName);
            if (metaData != null)
            {
                // The row is deleted from the database before it leaves the collection. Properties
                // is reassigned so the changed collection is written back to the group.
                metaData.DeleteDb();
                metaDataCollection.Remove(metaData);
                nodeGroup.Properties = metaDataCollection;
            }
        }

        private void SaveMetadata(INodeGroup nodeGroup, string metadataName, string metadataValue, int order)
        {
            var metaDataCollection = nodeGroup.Properties as MetaDataCollection;
            var metaData = metaDataCollection.GetMetaData(metadataName);
            if (metaData == null)
            {
                // With no existing entry, a null value creates nothing.
                if (metadataValue != null)
                {
                    metaData = CreateMetaData(nodeGroup, metadataName, metadataValue, order);
                    metaData.InsertDb();
                    metaDataCollection.Add(metaData);
                }
            }
            else if (!metaData.ValueEquals(metadataValue))
            {
                // The updated entry keeps its position in the collection.
                var index = metaDataCollection.IndexOf(metaData);
                metaData.Value = metadataValue;
                metaData.UpdateDb();
                metaDataCollection[index] = metaData;
            }
            nodeGroup.Properties = metaDataCollection;
        }

        public IDictionary<string, object> GetMappedValue(string volume, string productCode, string appCode, FirstDocMapping fdrdMapping)
        {
            using (IDmsRepository dmsRepository = GetTortenexQuery().GetDmsRepository())
            {
                Dictionary<string, string> dmsArgs = new Dictionary<string, string>();
                dmsArgs["volumeName"] = volume;
                dmsArgs["category"] = fdrdMapping.FdrdCategory;
                dmsArgs["version"] = fdrdMapping.FdrdRegionVersion;
                dmsArgs["type"] = fdrdMapping.FdrdRegionType;
                dmsArgs["ProductFamily"] = productCode;
                dmsArgs["Application"] = appCode;
                var result = dmsRepository.PerformBatchTask("GetMetadataValues", dmsArgs);
                if (result.ContainsKey("Dosage Strength"))
                {
                    // The dosage strength cleanup needs "Product" and "Dosage Form" in the same
                    // result. It replaces the "Dosage Strength" value before the conversion below.
                    GetDosageStrength(result);
                }

                foreach (var key in result.Keys)
                {
                    var data = result[key] as IEnumerable<dynamic>;
                    // Every value becomes an array of string ValueItems, so each key must hold a
                    // sequence.
                    result[key] = data.Select(x => new VELTATIA.TRS.API.Core.Models.ValueResponse<object>(Convert.ToString(x))).ToArray();
                }

                return result;
            }
        }

        /// <summary>
        /// Strips product names and dosage forms out of each strength text, then keeps the text
        /// from the first number onward. The cleaned texts are de-duplicated and sorted.
        /// </summary>
        private static void GetDosageStrength(IDictionary<string, object> result)
        {
            var dosageStrengths = result["Dosage Strength"] as IEnumerable<dynamic>;
            var products = result["Product"] as IEnumerable<dynamic>;
            var dosageForms = result["Dosage Form"] as IEnumerable<dynamic>;
            var sortedList = new SortedList<string, object>();
            foreach (var dosageStrength in dosageStrengths)
            {
                string busStrength = (string)dosageStrength;
                foreach (var busProduct in products)
                {
                    if (!string.IsNullOrEmpty(busProduct) && busStrength.IndexOf(busProduct, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        // Removal ignores case and takes out every occurrence. Example: product
                        // "Xyzol" and form "Tablet" turn "Xyzol 10 mg Tablet" into " 10 mg ".
                        busStrength = busStrength.Replace(busProduct, "", StringComparison.InvariantCultureIgnoreCase);
                    }
                }
                foreach (var _form in dosageForms)
                {
                    if (!string.IsNullOrEmpty(_form) && busStrength.IndexOf(_form, StringComparison.InvariantCultureIgnoreCase) >= 0)
                    {
                        busStrength = busStrength.Replace(_form, "", StringComparison.InvariantCultureIgnoreCase);
                    }
                }
                //search the first number, discard the tablet
                for (int i = 0; i < busStrength.Length - 1; i++)
                {
                    if (char.IsDigit(busStrength[i]))
                    {
                        // The cut only happens at a digit that starts the text or follows a space,
                        // so "B12" is not cut at the 1. The last character is never checked.
                        if (i == 0 || busStrength[i - 1] == ' ')
                        {
                            busStrength = busStrength.Substring(i);
                            break;
                        }
                    }
                }
                var _tmpStrength = busStrength.Trim();
                // Equal cleaned texts collapse into one key. Sorting uses the default string
                // comparer.
                sortedList[_tmpStrength] = _tmpStrength;
            }
            result["Dosage Strength"] = sortedList.Values;
        }
    }
}
