using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Interfaces IRegionalObject
    /// <para>Contains data for a regional object.</para>
    /// </summary>

    public class ServerRegionalObject : NameObject, IRegionalObject
    {
        /// <summary>
        /// Builds the All and Unknown sentinels; it must be injected before either is read.
        /// </summary>
        [Dependency]
        public Func<int, string, string, IRegionalObject> CreateServerRegionalObjectwithParam { get; set; }

        #region Services to be injected

        private IDBEctdTemplateRepository _dbEctdTemplateRepository;

        #endregion

        #region IRegionalObject Propeties and Functions

        /// <summary> Constructor of Regional Object. </summary>
        [InjectionConstructor]
        public ServerRegionalObject() { }

        /// <summary> Constructor of Regional Object with parameters object. </summary>
        /// <param name="id"> Regional object's id. </param>
        /// <param name="name"> Regional object's name. </param>
        /// <param name="desc"> Regional object's description. </param>
        public ServerRegionalObject(int id, string name, string desc)
        {
            ID = id;
            Name = name;
            Description = desc;

            // A region built by this constructor knows only one country, whose code is its name
            // and whose display name is its description.
            CountryList = new Dictionary<string, string>
            {
                {name, desc}
            };
        }
        /// <summary>
        /// List of known regionals.
        /// </summary>
        protected IEnumerable<IRegionalObject> KnownRegionals { get; set; }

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
        /// <summary> Contains the object "All" for regional object. </summary>
        public IRegionalObject All
        {
            get
            {
                // A new object is created on every read, so two reads of All are not the same
                // instance.
                return CreateServerRegionalObjectwithParam(0, "All", "All");
            }

        }
        /// <summary> Contains the object "Unknown" for regional object. </summary>
        public IRegionalObject Unknown
        {
            get
            {
                // Unknown takes id 10000, which keeps it apart from All at id 0.
                return CreateServerRegionalObjectwithParam(10000, "Unknown", "Unknown");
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
            // The match ignores case. When nothing matches, the default pair gives a null Value,
            // and a null CountryList also yields null.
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
            // GetRegionalList throws NotSupportedException here, so this call fails unless a
            // subclass overrides GetRegionalList.
            var regionalObject = GetRegionalList().FirstOrDefault(t => string.Equals(t.Name,
                name, StringComparison.InvariantCultureIgnoreCase));
            // Any name not found falls back to Unknown, which means this method never returns
            // null.
            return regionalObject ?? Unknown;
        }
        /// <summary>
        /// Gets all regions
        /// </summary>
        /// <param name="nameSort">Parameter to name sort</param>
        /// <returns>All region objects</returns>
        public virtual IEnumerable<IRegionalObject> GetRegionalList(bool nameSort = false)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Returns list of all regional names, including All
        /// </summary>
        /// <returns>List of regional names, including All</returns>
        public IEnumerable<IRegionalObject> GetRegionalAllList()
        {
            // All always comes first, ahead of the regions in their listed order.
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
            string regionalName = DBEctdTemplateRepository.GetRegionalNamebyApplicationId(appID);
            var regionalObject = GetRegionalByName(regionalName);
            // GetRegionalByName never returns null, so this fallback is never used.
            return regionalObject ?? Unknown;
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
        /// <summary>
        /// Gets regional description list
        /// </summary>
        /// <param name="nameSort">Name sort</param>
        /// <returns>list of regional description</returns>
        public IEnumerable<IRegionalObject> GetRegionalDescriptionList(bool nameSort = false)
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Get regional based on type
        /// </summary>
        /// <param name="type">type</param>
        /// <returns>Get regional based on type</returns>
        public IRegionalObject GetRegionalByType(string type)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
