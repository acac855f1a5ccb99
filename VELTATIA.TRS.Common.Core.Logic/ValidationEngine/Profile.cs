namespace VELTATIA.TRS.Common.Core.Logic.ValidationEngine
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using Cache;
    using Common.Core.Interface;
    using Common.Core.Interface.ValidationEngine;
    using ICategory = Common.Core.Interface.ValidationEngine.ICategory;
    using Common.Data.Domain;
    using Common.Data.Logic;
    using Common.Utility.Helper.Extensions;
    using global::Unity;
    using WCF.DB.Interface;
    using WCF.DB.Repository.Interface;
    #endregion

    /// <summary>
    /// Represents the Profile business object
    /// </summary>
    public class Profile : NameObject, IProfile
    {
        #region Private Data Member

        private IDBProfileRepository _dbProfileRepository;
        private ISkippedRule _skippedRuleService;
        private IObjectGenerator _objectGenerator;
        private IList<ISkippedRule> _skippedRules;
        private string _xmlProfileFileName;

        private XmlDocument _profileDocument;

        #endregion

        #region Public Data Member

        /// <summary>
        /// Gets or sets the data model.
        /// </summary>
        /// <value>The data model.</value>
        public ValProfile DataModel { get; set; } = new ValProfile();

        #endregion

        #region Constructors

        [InjectionConstructor]
        public Profile()
        {
        }

        #endregion

        #region DI Members

        /// <summary>
        /// Gets or sets the create profile.
        /// </summary>
        /// <value>The create profile.</value>
        [Dependency]
        public Func<IProfile> CreateProfile { get; set; }

        /// <summary>
        /// Gets or sets the create PDF profile.
        /// </summary>
        /// <value>The create PDF profile.</value>
        [Dependency]
        public Func<PdfProfile> CreatePdfProfile { get; set; }

        /// <summary>
        /// Gets or sets the get database profile repository.
        /// </summary>
        /// <value>The get database profile repository.</value>
        [Dependency]
        public Func<IDBProfileRepository> GetDBProfileRepository { get; set; }

        /// <summary>
        /// Database profile manager
        /// </summary>
        protected IDBProfileRepository DBProfileRepository
        {
            get
            {
                // The repository is created on first use and then reused. The property returns
                // null when no factory was injected.
                if (_dbProfileRepository == null && GetDBProfileRepository != null)
                {
                    _dbProfileRepository = GetDBProfileRepository();
                }

                return _dbProfileRepository;
            }
        }

        /// <summary>
        /// Gets or sets the get skipped rule service.
        /// </summary>
        /// <value>The get skipped rule service.</value>
        [Dependency]
        public Func<ISkippedRule> GetSkippedRuleService { get; set; }

        /// <summary>
        /// Skipped Rule manager
        /// </summary>
        protected ISkippedRule SkippedRuleService()
        {
            // The same lazy, once-only creation as DBProfileRepository applies here. A missing
            // factory gives null, and callers then throw on use.
            if (_skippedRuleService == null && GetSkippedRuleService != null)
            {
                _skippedRuleService = GetSkippedRuleService();
            }

            return _skippedRuleService;
        }


        [Dependency]
        public Lazy<MetaDataDependency> MetaDataService { get; set; }


        public IXmlMetadataRepository GetXmlMetadataRepository()
        {
            return MetaDataService.Value.GetXmlMetadataRepository.Value;
        }


        public ICacheFactory CacheFactory()
        {
            return MetaDataService.Value.GetCacheFactory.Value;
        }


        /// <summary>
        /// Gets or sets the create object generator method.
        /// </summary>
        /// <value>The create object generator method.</value>
        [Dependency]
        public Func<IObjectGenerator> CreateObjectGenerator { get; set; }

        /// <summary>
        /// Object genarator manager
        /// </summary>
        public IObjectGenerator ObjectGeneratorInstance
        {
            get
            {
                // The generator is created once per Profile instance. It stays null when no
                // factory was injected.
                if (_objectGenerator == null && CreateObjectGenerator != null)
                {
                    _objectGenerator = CreateObjectGenerator();
                }
                return _objectGenerator;
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public override long ID
        {
            get
            {
                return DataModel.ProfileKey;
            }
            set
            {
                DataModel.ProfileKey = value;
            }
        }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            get
            {
                return DataModel.Name;
            }
            set
            {
                DataModel.Name = value;
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                return DataModel.Description;
            }
            set
            {
                DataModel.Description = value;
            }
        }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>The region.</value>
        public string Region
        {
            get
            {
                return DataModel.Region;
            }
            set
            {
                DataModel.Region = value;
            }
        }

        /// <summary>
        /// Gets or sets the owner.
        /// </summary>
        /// <value>The owner.</value>
        public string Owner
        {
            get
            {
                return DataModel.Owner;
            }
            set
            {
                DataModel.Owner = value;
            }
        }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string Version
        {
            get
            {
                return DataModel.Version;
            }
            set
            {
                DataModel.Version = value;
            }
        }

        /// <summary>
        /// Gets or sets the language.
        /// </summary>
        /// <value>The language.</value>
        public string Language { get; set; }

        /// <summary>
        /// Gets or sets the name of the base profile.
        /// </summary>
        /// <value>The name of the base profile.</value>
        public string BaseProfileName
        {
            get
            {
                return DataModel.BaseProfileName;
            }
            set
            {
                DataModel.BaseProfileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the skipped rules.
        /// </summary>
        /// <value>The skipped rules.</value>
        public IList<ISkippedRule> SkippedRules
        {
            get
            {
                // Unsaved profiles (ID of zero or less) start with an empty list instead of
                // querying the service. Once the list is loaded it is kept until it is replaced by
                // the setter.
                if (_skippedRules == null)
                    _skippedRules = (ID <= 0) ? new List<ISkippedRule>() : SkippedRuleService().GetSkippedRules(ID);
                return _skippedRules;
            }
            set
            {
                _skippedRules = value;
            }
        }

        /// <summary>
        /// Gets or sets the categories.
        /// </summary>
        /// <value>The categories.</value>
        public IList<ICategory> Categories { get; set; }

        /// <summary>
        /// Gets or sets the name of the XML profile file.
        /// </summary>
        /// <value>The name of the XML profile file.</value>
        public string XmlProfileFileName
        {
            get
            {
                return _xmlProfileFileName;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _xmlProfileFileName = value;
                    // Assigning Handle also clears Categories and reloads the header fields.
                    // Callers therefore get Name, Region, Version, Language and Description
                    // refreshed from the new file. An empty or null value leaves both the file
                    // name and the loaded document as they were.
                    this.Handle = GetProfileXmlDocument(this.XmlProfileFileName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the handle.
        /// </summary>
        /// <value>The handle.</value>
        public XmlDocument Handle
        {
            get
            {
                if (_profileDocument == null)
                {
                    _profileDocument = GetProfileXmlDocument(XmlProfileFileName);
                }
                return _profileDocument;
            }
            set
            {
                // Setting a new document drops any loaded categories. They are reloaded only when
                // a caller asks for them, so Categories is null until LoadXmlCategories runs
                // again.
                _profileDocument = value;
                Categories = null;

                // Reload new header region information
                if (value != null)
                {
                    LoadXmlHeader(value);
                }
            }
        }


        /// <summary>
        /// Loads the default XML profile.
        /// </summary>
        /// <param name="includeCategory">if set to <c>true</c> [include category].</param>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="dtdVersion">The DTD version.</param>
        public virtual void LoadDefaultXmlProfile(bool includeCategory, string regionName, string dtdVersion)
        {
            // Setting XmlProfileFileName already loads the document and reads the header through
            // the Handle setter. The next two lines repeat that work on the same cached document.
            // With a blank default name the setter does nothing, so Handle is then loaded for an
            // empty file name.
            XmlProfileFileName = GetDefaultXmlProfileName(regionName, dtdVersion);
            Handle = GetProfileXmlDocument(XmlProfileFileName);
            LoadXmlHeader(Handle);

            if (includeCategory)
            {
                // Loads Categories
                LoadXmlCategories();
            }
        }

        /// <summary>
        /// Loads the XML profile.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public virtual void LoadXmlProfile(string fileName)
        {
            XmlProfileFileName = fileName;

            // The setter already reloaded the header when the name was non-empty. This getter call
            // loads the document lazily when the setter ignored an empty name.
            if (Handle != null)
            {
                // Reload new header region information
                LoadXmlHeader(Handle);
            }
        }


        /// <summary>
        /// Loads the XML profile.
        /// </summary>
        /// <param name="xmlProfileDocument">The XML profile document.</param>
        public virtual void LoadXmlProfile(XmlDocument xmlProfileDocument, bool includeCategories)
        {
            // The Handle setter skips the header load when the document is null, and the Handle
            // getter below then loads the document for the current file name.
            Handle = xmlProfileDocument;
            if (Handle != null)
            {
                // Reload new header region information
                LoadXmlHeader(Handle);
                if (includeCategories)
                {
                    LoadXmlCategories();
                }
            }
        }

        /// <summary>
        /// Loads the XML header.
        /// </summary>
        /// <param name="doc">The doc.</param>
        public virtual void LoadXmlHeader(XmlDocument doc)
        {
            // This throws if doc is null or has no root element. When there is no "properties"
            // node, the current header values stay as they are instead of being cleared.
            XmlNode node = doc.DocumentElement.SelectSingleNode("properties");
            if (node != null)
            {
                Name = XmlFunctions.GetTextNodeValue(node, "name");
                Region = XmlFunctions.GetTextNodeValue(node, "region");
                Version = XmlFunctions.GetTextNodeValue(node, "version");
                Language = XmlFunctions.GetTextNodeValue(node, "language");
                Description = XmlFunctions.GetTextNodeValue(node, "description");
            }
        }

        /// <summary>
        /// Loads the XML categories.
        /// </summary>
        public virtual void LoadXmlCategories()
        {
            IList<ICategory> categoryList = new List<ICategory>();
            XmlDocument doc = Handle;
            if (doc != null)
            {
                // Only direct category children of the root's "categories" element are read. When
                // there are none, Categories becomes an empty list rather than null. When there is
                // no document, Categories is left unchanged.
                const string path = "categories/category";
                XmlNodeList nodes = doc.DocumentElement.SelectNodes(path);
                foreach (XmlNode node in nodes)
                {
                    Category aCategory = new Category(node);
                    categoryList.Add(aCategory);
                }

                Categories = categoryList;
            }
        }

        /// <summary>
        /// Inserts DB.
        /// </summary>
        public void InsertDb()
        {
            // The key returned by the repository becomes this profile's ID. Because of that,
            // SkippedRules loaded later query the saved row.
            ID = DBProfileRepository.AddNew(DataModel).Value;
        }

        /// <summary>
        /// Deletes DB.
        /// </summary>
        public void DeleteDb()
        {
            DBProfileRepository.Delete(ID);
        }

        /// <summary>
        /// Updates DB.
        /// </summary>
        public void UpdateDb()
        {
            DBProfileRepository.Update(DataModel);
        }

        /// <summary>
        /// Datas to object.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <returns></returns>
        public ValProfile Data2Object(DataRow row)
        {
            return row.ConvertToModel<ValProfile>();
        }

        /// <summary>
        /// Gets XMLProfile names by Region and DTVersion
        /// </summary>
        /// <returns>Array of string.</returns>
        public virtual string[] GetXmlProfileNames(string regionName, string dtdVersion)
        {
            var config = ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion);
            // Profiles are looked up in a "ValidationProfile" folder next to the configuration
            // file for this region and DTD version. Directory.GetFiles throws if that folder is
            // missing.
            var filePath = Path.GetDirectoryName(config.FilePath);
            var baseDir = Path.Combine(filePath, "ValidationProfile");
            return Directory.GetFiles(baseDir);
        }

        /// <summary>
        /// Gets the XML profile names beside the executing assembly.
        /// </summary>
        protected virtual string[] GetXmlProfileNames()
        {
            // The assembly's local path (its CodeBase URI does not parse on every platform); the
            // round trip through Uri and unescaping gives the same local path back.
            var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var path1 = Path.Combine(dir, "ValidationProfile");
            var path = new Uri(path1).AbsolutePath;
            path = Uri.UnescapeDataString(path);
            return Directory.GetFiles(path);
        }

        /// <summary>
        /// Gets the name of the  default XML profile by Region and DTD version
        /// </summary>
        /// <returns>System.String.</returns>
        public virtual string GetDefaultXmlProfileName(string regionName, string dtdVersion)
        {
            var config = ObjectGeneratorInstance.GetConfiguration(regionName, dtdVersion);
            string profileName = config.AppSettings.Settings["DefaultProfileName"]?.Value;
            // A missing or empty "DefaultProfileName" setting returns an empty string, never null.
            return string.IsNullOrEmpty(profileName) ? string.Empty : profileName;
        }

        /// <summary>
        /// Gets the XML document of the profile.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <returns>XmlDocument.</returns>
        public virtual XmlDocument GetProfileXmlDocument(string fileName)
        {
            // The cache key is built from the file name alone, so profiles with the same file name
            // share one cached document. They also share the same XmlDocument instance across
            // every Profile.
            var key = "MetaData-ProfileXml-" + fileName;
            var cache = CacheFactory().GetCacheManager(typeof(Profile).FullName);
            var doc = cache.GetData(key) as XmlDocument;
            if (doc == null)
            {
                // A null result from the repository is still stored in the cache, and it is looked
                // up again on the next call because the cache returns null for it.
                doc = GetXmlMetadataRepository().GetTemplateXml(fileName);
                cache.AddOrUpdate(key, doc);
            }
            return doc;
        }

        /// <summary>
        /// Gets the XML profile documents by region
        /// </summary>
        /// <param name="regionName">The name of the region.</param>
        /// <param name="version">The version.</param>
        /// <returns>IList&lt;XmlDocument&gt;.</returns>
        public virtual IList<XmlDocument> GetProfileXmlDocuments(string regionName, string version)
        {
            var list = new List<XmlDocument>();
            var fileNames = GetXmlProfileNames(regionName, version);
            foreach (var fileName in fileNames)
            {
                // Only the bare file name is passed on, because documents are cached and fetched
                // by file name rather than by full path.
                string name = Path.GetFileName(fileName);
                XmlDocument doc = GetProfileXmlDocument(name);
                if (doc != null)
                {
                    list.Add(doc);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the XML profile documents by all DTD version
        /// </summary>
        /// <returns>IList&lt;XmlDocument&gt;.</returns>
        public virtual IList<XmlDocument> GetProfileXmlDocuments()
        {
            var list = new List<XmlDocument>();
            var fileNames = GetXmlProfileNames();
            foreach (var fileName in fileNames)
            {
                string name = Path.GetFileName(fileName);
                XmlDocument doc = GetProfileXmlDocument(name);
                if (doc != null)
                {
                    list.Add(doc);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets all regional profiles.
        /// </summary>
        /// <returns>List of all profiles included database profile</returns>
        public virtual IList<IProfile> GetAllRegionalProfiles()
        {
            // XML profiles are gathered first, so when a database profile has the same name as an
            // XML profile, the XML one is kept.
            IDictionary<string, IList<string>> regionDtdInfos = ObjectGeneratorInstance.GetRegionDtdInfos();
            IList<IProfile> allProfileList = new List<IProfile>();
            foreach (var regionDtd in regionDtdInfos)
            {
                foreach (var dtd in regionDtd.Value)
                {
                    IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(regionDtd.Key, dtd);
                    if (iProfileXml == null) continue;

                    //Different version of profiles exist in the same region
                    IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(regionDtd.Key, dtd);
                    foreach (var profileXml in profileXmlList)
                    {
                        // Each document is loaded into a fresh instance from the resolved
                        // profile's factory, so region-specific profile types are kept. Categories
                        // are skipped here to keep the listing light.
                        var xmlProfile = iProfileXml.CreateProfileInstance();
                        xmlProfile.LoadXmlProfile(profileXml, false);

                        // The first profile with a given name wins. Later DTD versions or files
                        // with the same name are dropped.
                        if (!allProfileList.Any(x => x.Name == xmlProfile.Name))
                        {
                            allProfileList.Add(xmlProfile);
                        }
                    }
                }
            }

            // Distinct keeps the database from being queried twice for the same region.
            foreach (string region in regionDtdInfos.Select(x => x.Key).Distinct())
            {
                IList<IProfile> dbProfileList = GetProfiles(region);

                foreach (var dbProfile in dbProfileList)
                {
                    if (!allProfileList.Any(x => x.Name == dbProfile.Name))
                    {
                        allProfileList.Add(dbProfile);
                    }
                }
            }

            return allProfileList;
        }

        #region DataBase

        /// <summary>
        /// Gets the profiles.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public IList<IProfile> GetProfiles(string region)
        {
            return GetProfilesByDtd(region, null);
        }

        /// <summary>
        /// Gets the profiles by DTD.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="dtdVersion">The DTD version.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public IList<IProfile> GetProfilesByDtd(string region, string dtdVersion)
        {
            IList<IProfile> list = new List<IProfile>();

            // Creates dataset
            DataSet ds = string.IsNullOrEmpty(dtdVersion)
                ? DBProfileRepository.GetProfileByRegion(region)
                : DBProfileRepository.GetProfileByRegionAndVersion(region, dtdVersion);

            // An empty dataset gives an empty list. Only the first table is read.
            if (ds.Tables.Count == 0)
            {
                return list;
            }

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                var aProfile = CreateProfile();
                // Skipped rules are loaded straight from the row's ProfileKey column, so they do
                // not depend on the ID of the new instance.
                aProfile.DataModel = aProfile.Data2Object(row);

                // Loads Skipped Rule List
                aProfile.SkippedRules = SkippedRuleService().GetSkippedRules(Convert.ToInt64(row["ProfileKey"]));
                list.Add(aProfile);
            }

            return list;
        }

        /// <summary>
        /// Gets the profiles by criteria version.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="criteriaVersion">The criteria version.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public IList<IProfile> GetProfilesByCriteriaVersion(string region, string criteriaVersion)
        {
            // All profiles in the region are loaded from the database and then filtered in memory
            // by an exact, case-sensitive match on Version.
            return GetProfilesByDtd(region, null).Where(x => x.Version == criteriaVersion).ToList();
        }

        /// <summary>
        /// Gets the profile.
        /// </summary>
        /// <param name="profileKey">The profile key.</param>
        /// <returns>IProfile.</returns>
        public virtual IProfile GetProfile(long profileKey)
        {
            ValProfile data = DBProfileRepository.Find(profileKey);
            if (data != null)
            {
                IProfile profile = CreateProfile();
                profile.DataModel = data;
                profile.SkippedRules = SkippedRuleService().GetSkippedRules(profileKey);

                return profile;
            }

            return null;
        }

        #endregion

        #region XmlProfile

        /// <summary>
        /// Gets the XML profiles by region.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public virtual IList<IProfile> GetXmlProfilesByRegion(string region)
        {
            IList<string> dtds = ObjectGeneratorInstance.GetDtdInfos(region);
            IList<IProfile> allProfileList = new List<IProfile>();
            foreach (var dtd in dtds)
            {
                IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(region, dtd);
                if (iProfileXml == null) continue;

                //Different version of profiles exist in the same region
                IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(region, dtd);
                foreach (var profileXml in profileXmlList)
                {
                    var xmlProfile = iProfileXml.CreateProfileInstance();
                    xmlProfile.LoadXmlProfile(profileXml, true);

                    if (!allProfileList.Any(x => x.Name == xmlProfile.Name))
                    {
                        allProfileList.Add(xmlProfile);
                    }
                }
            }

            return allProfileList;
        }

        /// <summary>
        /// Gets the XML profiles by region and version.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="regionVersion">The region version.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public virtual IList<IProfile> GetXmlProfilesByRegionAndVersion(string region, string regionVersion)
        {
            IList<string> dtds = ObjectGeneratorInstance.GetDtdInfos(region);
            IList<IProfile> allProfileList = new List<IProfile>();
            foreach (var dtd in dtds)
            {
                // Only the DTD that exactly equals regionVersion is used. An unknown version gives
                // an empty list.
                if (regionVersion != dtd) continue;

                IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(region, dtd);
                if (iProfileXml == null) continue;

                //Different version of profiles exist in the same region
                IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(region, dtd);
                {
                    foreach (var profileXml in profileXmlList)
                    {
                        var xmlProfile = iProfileXml.CreateProfileInstance();
                        xmlProfile.LoadXmlProfile(profileXml, true);

                        if (!allProfileList.Any(x => x.Name == xmlProfile.Name))
                        {
                            allProfileList.Add(xmlProfile);
                        }
                    }
                }
            }

            return allProfileList;
        }

        /// <summary>
        /// Gets the xml profiles by DTD.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="dtdVersion">The DTD version.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public virtual IList<IProfile> GetXmlProfilesByDtd(string regionName, string dtdVersion)
        {
            IList<IProfile> allProfileList = new List<IProfile>();
            IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(regionName, dtdVersion);
            if (iProfileXml == null) return allProfileList;

            //Different version of profiles exist in the same region
            IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(regionName, dtdVersion);
            {
                foreach (var profileXml in profileXmlList)
                {
                    var xmlProfile = iProfileXml.CreateProfileInstance();
                    xmlProfile.LoadXmlProfile(profileXml, true);

                    if (!allProfileList.Any(x => x.Name == xmlProfile.Name))
                    {
                        allProfileList.Add(xmlProfile);
                    }
                }
            }

            return allProfileList;
        }

        /// <summary>
        /// Gets the xml profiles by criteria version.
        /// </summary>
        /// <param name="regionName">Name of the region.</param>
        /// <param name="criteriaVersion">The criteria version.</param>
        /// <returns>IList&lt;IProfile&gt;.</returns>
        public virtual IList<IProfile> GetXmlProfilesByCriteriaVersion(string regionName, string criteriaVersion)
        {
            IList<string> dtds = ObjectGeneratorInstance.GetDtdInfos(regionName);
            IList<IProfile> allProfileList = new List<IProfile>();
            foreach (var dtd in dtds)
            {
                IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(regionName, dtd);
                if (iProfileXml == null) continue;

                //Different version of profiles exist in the same region
                IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(regionName, dtd);
                foreach (var profileXml in profileXmlList)
                {
                    var xmlProfile = iProfileXml.CreateProfileInstance();
                    xmlProfile.LoadXmlProfile(profileXml, true);

                    // The name check comes before the version filter. A same-named profile with a
                    // different version is not added and does not block a later match.
                    if (!allProfileList.Any(x => x.Name == xmlProfile.Name) && xmlProfile.Version == criteriaVersion)
                    {
                        allProfileList.Add(xmlProfile);
                    }
                }
            }

            return allProfileList;
        }

        /// <summary>
        /// Gets the XML profile by name.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="includeCategories">if set to <c>true</c> [include categories].</param>
        /// <returns>IProfile.</returns>
        public virtual IProfile GetXmlProfile(string region, string profileName, bool includeCategories)
        {
            IList<string> dtds = ObjectGeneratorInstance.GetDtdInfos(region);
            foreach (var dtd in dtds)
            {
                IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(region, dtd);
                if (iProfileXml == null) continue;

                //Different version of profiles exist in the same region
                IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(region, dtd);
                foreach (var profileXml in profileXmlList)
                {
                    var xmlProfile = iProfileXml.CreateProfileInstance();
                    xmlProfile.LoadXmlProfile(profileXml, includeCategories);

                    // This returns the first match in DTD order and then file order. The
                    // categories of that profile are loaded only if includeCategories was true.
                    if (xmlProfile.Name == profileName)
                    {
                        return xmlProfile;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the 1st XML profile by name included all DTD version
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="includeCategories">if set to <c>true</c> [include categories].</param>
        /// <returns>IProfile.</returns>
        public virtual IProfile GetXmlProfile(string profileName, bool includeCategories)
        {
            IList<XmlDocument> profileXmlList = GetProfileXmlDocuments();
            foreach (var profileXml in profileXmlList)
            {
                // This searches the folder beside the executing assembly instead of the per-region
                // configuration folders.
                var xmlProfile = CreateProfileInstance();
                xmlProfile.LoadXmlProfile(profileXml, includeCategories);

                if (xmlProfile.Name == profileName)
                {
                    return xmlProfile;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the XML profile from file name.
        /// </summary>
        /// <param name="profileFileName">Name of the profile file.</param>
        /// <returns>IProfile.</returns>
        public virtual IProfile GetXmlProfileFromFileName(string profileFileName)
        {
            XmlDocument doc = GetProfileXmlDocument(profileFileName);
            if (doc != null)
            {
                var aProfile = CreateProfileInstance();
                aProfile.LoadXmlProfile(doc, true);
                return aProfile;
            }

            return null;
        }

        /// <summary>
        /// Gets the profile by name.
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        /// <returns>IProfile.</returns>
        public virtual IProfile GetProfileByName(string profileName)
        {
            // This builds the full regional list, both XML and database, for each lookup. Where
            // names match, XML profiles take precedence.
            var profileList = GetAllRegionalProfiles();
            return profileList.FirstOrDefault(p => p.Name == profileName);
        }

        #endregion

        /// <summary>
        /// Creates the profile.
        /// </summary>
        /// <returns>IProfile.</returns>
        public virtual IProfile CreateProfileInstance()
        {
            return CreateProfile();
        }

        public virtual string GetIndexPath()
        {
            return "index.xml";
        }

        /// <summary>
        /// Gets the PDF XML profile.
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <param name="includeCategories">if set to <c>true</c> [include categories].</param>
        /// <returns>IProfile.</returns>
        public IProfile GetPdfXmlProfile(string region, string profileName, bool includeCategories)
        {
            IList<string> dtds = ObjectGeneratorInstance.GetDtdInfos(region);
            foreach (var dtd in dtds)
            {
                IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(region, dtd);
                if (iProfileXml == null) continue;

                //Different version of profiles exist in the same region
                IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(region, dtd);
                foreach (var profileXml in profileXmlList)
                {
                    // Documents are loaded into PdfProfile instances instead of the resolved
                    // profile's type, so PDF-specific rules are available.
                    var pdfProfile = CreatePdfProfile();
                    pdfProfile.LoadXmlProfile(profileXml, includeCategories);

                    if (pdfProfile.Name == profileName)
                    {
                        return pdfProfile;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Pdf Profiles with the lastest version
        /// </summary>
        /// <param name="region">The region.</param>
        /// <param name="dtdVersion">The DTD version.</param>
        /// <param name="includeCategories">if set to <c>true</c> [include categories].</param>
        /// <returns>IProfile.</returns>
        public IProfile GetLatestPdfXmlProfile(string region, string dtdVersion, bool includeCategories)
        {
            IProfile iProfileXml = ObjectGeneratorInstance.ResolveValidationProfile(region, dtdVersion);
            if (iProfileXml == null) return null;

            PdfProfile aPdfProfile = null;

            //Different version of profiles exist in the same region
            IList<XmlDocument> profileXmlList = iProfileXml.GetProfileXmlDocuments(region, dtdVersion);
            foreach (var profileXml in profileXmlList)
            {
                var pdfProfile = CreatePdfProfile();
                pdfProfile.LoadXmlProfile(profileXml, includeCategories);

                // Versions are compared part by part, numerically where both parts are numbers.
                // For example, "10" sorts after "9". When versions are equal, the first
                // document loaded is kept. An empty list returns null.
                if (aPdfProfile == null || (aPdfProfile != null && CompareVersions(pdfProfile.Version, aPdfProfile.Version) > 0))
                {
                    aPdfProfile = pdfProfile;
                }
            }

            return aPdfProfile;
        }

        private static int CompareVersions(string left, string right)
        {
            var leftParts = (left ?? string.Empty).Split('.');
            var rightParts = (right ?? string.Empty).Split('.');
            for (int i = 0; i < Math.Max(leftParts.Length, rightParts.Length); i++)
            {
                string l = i < leftParts.Length ? leftParts[i] : "0";
                string r = i < rightParts.Length ? rightParts[i] : "0";
                long ln, rn;
                int result = long.TryParse(l, out ln) && long.TryParse(r, out rn) ? ln.CompareTo(rn) : string.Compare(l, r);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets the name of the PDF class.
        /// </summary>
        /// <param name="fRSID">The frsid.</param>
        /// <returns>IPdfClassName.</returns>
        public virtual IPdfClassName GetPdfClassName(string fRSID)
        {
            // This returns null when categories were never loaded, for example when a profile was
            // loaded with includeCategories set to false.
            if (Categories == null || Categories.Count == 0)
                return null;
            foreach (var categories in Categories)
            {
                if (categories == null)
                {
                    continue;
                }
                foreach (var rule in categories.Rules)
                {
                    // Every rule is treated as a PdfRule. A rule of another type makes pdfRule
                    // null, and the loop below then throws.
                    PdfRule pdfRule = rule as PdfRule;
                    foreach (PdfClassName pdfClassName in pdfRule.PdfClassNames)
                    {
                        // The match ignores case and uses ordinal comparison, and the first match
                        // in category and rule order is returned.
                        if (string.Equals(pdfClassName.Value, fRSID, StringComparison.OrdinalIgnoreCase))
                        {
                            return pdfClassName;
                        }
                    }
                }
            }
            return null;
        }
    }
}
