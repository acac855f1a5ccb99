using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using Unity.Lifetime;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Interfaces IRegionalObject
    /// <para>Contains data for a regional object.</para>
    /// </summary>

    public class RegionalObject : NameObject, IRegionalObject
    {
        #region Services to be injected
        private IDBEctdTemplateRepository _dbEctdTemplateRepository; 
        #endregion
        #region Private fields

        private IRegionalObject _allRegion;
        private IRegionalObject _unknownRegion;

        #endregion
        #region IRegionalObject Propeties and Functions
        /// <summary>
        /// List of known regionals.
        /// </summary>
        protected IEnumerable<IRegionalObject> KnownRegionals { get; set; }
        /// <summary> Constructor of Regional Object. </summary>
        [InjectionConstructor]
        public RegionalObject() { }

        /// <summary> Constructor of Regional Object with parameters object. </summary>
        /// <param name="id"> Regional object's id. </param>
        /// <param name="name"> Regional object's name. </param>
        /// <param name="desc"> Regional object's description. </param>
        public RegionalObject(int id, string name, string desc)
        {
            ID = id;
            Name = name;
            Description = desc;
            CountryList = new Dictionary<string, string>
            {
                {name, desc}
            };
        }
        /// <summary> Isntantiate TRS Application injection. </summary>
        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }
        /// <summary> Instantiates ectd template repository </summary>
        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }
        /// <summary> Instantiates and returns the ectd template repository. </summary>
        protected IDBEctdTemplateRepository DBEctdTemplateRepository
        {
            get
            {
                if (_dbEctdTemplateRepository == null && GetDBEctdTemplateRepository != null)
                {
                    _dbEctdTemplateRepository = GetDBEctdTemplateRepository();
                }
                return _dbEctdTemplateRepository;
            }
        }

        /// <summary> Creates new instance of Regional Object With Parameter </summary>
        [Dependency]
        public Func<int, string, string, IRegionalObject> CreateRegionalObjectWithParam { get; set; }

        /// <summary> Isntantiate CacheFactory injection. </summary>
        [Dependency]
        public Lazy<ICacheFactory> CacheFactory { get; set; }
        /// <summary> Gets the CacheManager. </summary>
        /// <value> The CacheManager. </value>
        protected ICacheManager CacheManager
        {
            get
            {
                // The cache is looked up by the full type name, so every RegionalObject instance
                // shares the same entries.
                return CacheFactory.Value.GetCacheManager(typeof(RegionalObject).FullName);
            }
        }
        /// <summary> Contains the object "All" for regional object. </summary>
        public IRegionalObject All
        {
            get
            {
                if (_allRegion == null)
                    _allRegion = CreateRegionalObjectWithParam(0, "All", "All");
                return _allRegion;
            }

        }
        /// <summary> Contains the object "Unknown" for regional object. </summary>
        public IRegionalObject Unknown
        {
            get
            {
                if (_unknownRegion == null)
                    _unknownRegion = CreateRegionalObjectWithParam(10000, "Unknown", "Unknown");
                return _unknownRegion;
            }

        }
        /// <summary> Returns the dictionary of Country List where the key is  the country code and the value is country name </summary>
        public IDictionary<string, string> CountryList { get; set; }
        /// <summary>
        /// Returns country name based on key
        /// </summary>
        /// <param name="code">Key of the country name to search.</param>
        /// <returns>Value of the searched key of country name.</returns>
        public string GetCountryName(string code)
        {
            return CountryList?.FirstOrDefault(t => string.Equals(t.Key,
                code, StringComparison.InvariantCultureIgnoreCase)).Value;
        }
        /// <summary>
        /// Returns regional object based on regional name
        /// </summary>
        /// <param name="name">The regional name to search.</param>
        /// <returns>The regional object based on the search regional name.</returns>
        public IRegionalObject GetRegionalByName(string name)
        {
            var regionalObject = GetRegionalList().FirstOrDefault(t => string.Equals(t.Name,
                name, StringComparison.InvariantCultureIgnoreCase));
            if (regionalObject == null)
            {
                // The check is case-sensitive, so "all" resolves to Unknown while "All" resolves
                // to the All sentinel.
                if (string.Equals(name, "All")) return All;
                return Unknown;
            }
            return regionalObject;
        }
        /// <summary>
        /// Gets all regions
        /// </summary>
        /// <param name="nameSort">Parameter to name sort</param>
        /// <returns>All region objects</returns>
        public virtual IEnumerable<IRegionalObject> GetRegionalList(bool nameSort = false)
        {
            // The list is built once and cached on this instance.
            if (KnownRegionals == null)
            {
                List<IRegionalObject> listRegion = new List<IRegionalObject>();
                IDictionary<int, IRegionDTDInfo> unConfigRegionList = new Dictionary<int, IRegionDTDInfo>();
                int count = 1;
                foreach (IRegionDTDInfo item in TrsApplication.Value.RegionDtdInfos)
                {
                    // Region names are stored in upper case, so the comparison uses the
                    // upper-cased incoming name. Only the first item seen for each name is kept.
                    if (listRegion.Exists(r => r.Name.Equals(item.RegionName.ToUpper())))
                        continue;
                    //Regions with a configured regional order are kept aside and added after the others.
                    var package = TrsApplication.Value.FindRegionMefPackage(item.RegionName, item.RegionDTDVersion);
                    // A missing Configuration or missing setting gives null, and such a region is
                    // numbered in arrival order.
                    string orderStr = package.Configuration?.AppSettings.Settings["RegionalOrderObjectId"]?.Value;
                    if (!string.IsNullOrEmpty(orderStr))
                    {
                        int order = 0;
                        // A value that is not an integer is ignored, and the region falls through
                        // to sequential numbering.
                        if (int.TryParse(orderStr, out order))
                        {
                            // If two packages share the same order value, the first one wins and
                            // the later one is dropped entirely, not numbered.
                            if (!unConfigRegionList.ContainsKey(order))
                            {
                                unConfigRegionList.Add(order, item);
                            }
                            continue;
                        }
                    }
                    listRegion.Add(CreateRegionalObjectWithParam(count, item.RegionName.ToUpper(), item.FullName));
                    count++;
                }
                //Add those unConfig datas.
                if (unConfigRegionList.Count > 0)
                {
                    // The configured regions are appended in Dictionary enumeration order, which
                    // is usually insertion order and not sorted by key. Their ids are the
                    // configured values and may clash with the sequential ids 1, 2 and so on.
                    foreach (var item in unConfigRegionList)
                    {
                        if (listRegion.Exists(r => r.Name.Equals(item.Value.RegionName.ToUpper())))
                            continue;
                        listRegion.Add(CreateRegionalObjectWithParam(item.Key, item.Value.RegionName.ToUpper(), item.Value.FullName));
                    }
                }
                KnownRegionals = listRegion;
            }
            // nameSort only orders the result and leaves the cached order unchanged.
            return nameSort ? KnownRegionals.OrderBy(r => r.Name) : KnownRegionals;
        }
        /// <summary>
        /// Gets regional description list
        /// </summary>
        /// <param name="nameSort">Name sort</param>
        /// <returns>list of regional description</returns>
        public virtual IEnumerable<IRegionalObject> GetRegionalDescriptionList(bool nameSort = false)
        {
            List<IRegionalObject> listRegion = new List<IRegionalObject>();
            int count = 1;
            foreach (IRegionDTDInfo item in TrsApplication.Value.RegionDtdInfos)
            {
                if (listRegion.Exists(r => r.Name.Equals(item.RegionName.ToUpper())))
                    continue;
                listRegion.Add(CreateRegionalObjectWithParam(count,
                    item.RegionName.ToUpper(), item.RegionDescription));
                count++;
            }
            // This list ignores configured order and uses descriptions. It is not cached, so
            // GetRegionalList keeps its own version.
            return nameSort ? listRegion.OrderBy(r => r.Name) : listRegion;
        }
        /// <summary>
        /// Returns list of all regional names, including All
        /// </summary>
        /// <returns>List of regional names, including All</returns>
        public IEnumerable<IRegionalObject> GetRegionalAllList()
        {
            var list = new List<IRegionalObject> { All };
            list.AddRange(GetRegionalList());
            return list;
        }
        /// <summary>
        /// Returns regional object based on application id
        /// </summary>
        /// <param name="appID"> Application id to search.</param>
        /// <returns>Returns regional object baesd on application id</returns>
        public IRegionalObject GetRegionalByApplicationID(long appID)
        {
            // Example: appID 42 is stored under the key "RegionalName_42". An entry that is not an
            // IRegionalObject counts as a miss.
            string key = string.Format("RegionalName_{0}", appID);
            IRegionalObject regionalObj = CacheManager.GetData(key) as IRegionalObject;
            if (regionalObj == null)
            {
                string regionalName = this.GetRegionalNameByApplicationID(appID);
                // GetRegionalByName never returns null, so the value that gets cached is either a
                // real region or Unknown.
                regionalObj = GetRegionalByName(regionalName) ?? Unknown;
                CacheManager.AddOrUpdate(key, regionalObj);
            }
            return regionalObj;
        }
        /// <summary>
        /// Get regional based on type
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>Regional</returns>
        public IRegionalObject GetRegionalByType(string type)
        {
            // The key uses the type exactly as given, so keys that differ only in case are cached
            // separately even though they resolve to the same region.
            string key = "RegionalName_Type_" + type;
            IRegionalObject regionalObj = CacheManager.GetData(key) as IRegionalObject;
            if (regionalObj == null)
            {
                regionalObj = GetRegionalByName(type) ?? Unknown;
                CacheManager.AddOrUpdate(key, regionalObj);
            }
            return regionalObj;
        }

        /// <summary>
        /// Returns regional name based on application id
        /// </summary>
        /// <param name="appID">Appication id to search</param>
        /// <returns>Returns regional name based on application id</returns>
        public string GetRegionalNameByApplicationID(long appID)
        {
            string regionalName = DBEctdTemplateRepository.GetRegionalNamebyApplicationId(appID);
            return regionalName;
        }
        #endregion
    }
}
