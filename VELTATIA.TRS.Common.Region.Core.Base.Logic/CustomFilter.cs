/*
 * Users' saved custom filters are handled through a repository, each holding its fields in one
 * EctdCustomfilter DataModel. Name, ID, UserKey, the template keys and IsPublic are views over
 * that model. GetCustomFilter finds one filter by key, and GetCustomFilters loads all of a user's
 * filters. Both create instances through the injected factory and fill them from the stored data.
 * CustomFilterCollection holds them and can check for a duplicate name while ignoring the filter
 * being edited.
 */
using System;
using System.Collections;
using System.Data;
using System.Xml.Serialization;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Core.Interface;

using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using Unity;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for CustomFilter.
    /// </summary>
    public class CustomFilter : NameObject, ICustomFilter, IWCFObject<EctdCustomfilter>
    {
        private IServiceHelper _serviceHelper;

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }
        protected IServiceHelper ServiceHelper
        {
            get
            {
                if (_serviceHelper == null && GetServiceHelper != null)
                {
                    _serviceHelper = GetServiceHelper();
                }
                return _serviceHelper;
            }
        }

        /// <summary>
        /// Reads the database setting from the property service, with an empty string as default.
        /// It requires ServiceHelper to be resolved.
        /// </summary>
        protected string DbEndPointName
        {
            get
            {
                return ServiceHelper.PropertyService.GetProperty(CommonUserSetting.DataBase.ToString(), string.Empty);
            }
        }

        private IDBCustomFilterRepository dbCustomFilterRepository;

        [Dependency]
        public Func<IDBCustomFilterRepository> GetDBCustomFilterRepository { get; set; }
        /// <summary>
        /// Lazily resolved and cached; every lookup and Db method goes through it.
        /// </summary>
        public IDBCustomFilterRepository DBCustomFilterRepositor
        {
            get
            {
                if (dbCustomFilterRepository == null && GetDBCustomFilterRepository != null)
                {
                    dbCustomFilterRepository = GetDBCustomFilterRepository();
                }
                return dbCustomFilterRepository;
            }
        }

        [Dependency]
        public Func<ICustomFilter> GetCustomFilterService { get; set; }
        public override string Name
        {
            get
            {
                return this.DataModel.CustomFilterName;
            }
            set
            {
                this.DataModel.CustomFilterName = value;
            }
        }

        public override long ID
        {
            get
            {
                return this.DataModel.CustomFilterKey;
            }
            set
            {
                this.DataModel.CustomFilterKey = value;
            }
        }

        public long UserKey
        {
            get
            {
                return this.DataModel.UserKey;
            }
            set
            {
                this.DataModel.UserKey = value;
            }
        }

        /// <summary>
        /// Reads a missing ICH template key as 0, while the setter always stores a value, so after
        /// any set the key is never null.
        /// </summary>
        public long ICHKey
        {
            get
            {
                if (DataModel.IchTemplateKey.HasValue)
                    return DataModel.IchTemplateKey.Value;
                else
                    return 0;
            }
            set
            {
                DataModel.IchTemplateKey = value;
            }
        }

        /// <summary>
        /// Same rule as ICHKey: null reads as 0, and setting stores the value even when it is 0.
        /// </summary>
        public long RegionalKey
        {
            get
            {
                if (DataModel.RegionalTemplateKey.HasValue)
                    return DataModel.RegionalTemplateKey.Value;
                else
                    return 0;
            }
            set
            {
                DataModel.RegionalTemplateKey = value;
            }
        }

        /// <summary>
        /// Stored as 1 or 0. Only 1 reads as true, so null or any other stored number reads as
        /// false.
        /// </summary>
        public bool IsPublic
        {
            get
            {
                return DataModel.IsPublic == 1;
            }
            set
            {
                DataModel.IsPublic = value ? 1 : 0;
            }
        }


        public EctdCustomfilter DataModel { get; set; } = new EctdCustomfilter();

        public CustomFilter()
        {
        }

        /// <summary>
        /// Returns null when no row has that key. Otherwise a new factory instance takes the found
        /// model as is.
        /// </summary>
        public ICustomFilter GetCustomFilter(long filterKey)
        {
            EctdCustomfilter row = DBCustomFilterRepositor.Find(filterKey);
            if (row == null)
                return null;
            else
            {
                ICustomFilter filter = GetCustomFilterService();
                filter.DataModel = row;
                return filter;
            }
        }

        /// <summary>
        /// Returns null, not an empty collection, when the user has no filters in the first table.
        /// </summary>
        public CollectionBase GetCustomFilters(long userKey)
        {
            DataSet dsFilters = DBCustomFilterRepositor.GetCustomfilterByUserkey(userKey);
            if (dsFilters.Tables[0].Rows.Count == 0)
                return null;

            CustomFilterCollection filterObjects = new CustomFilterCollection();
            foreach (DataRow row in dsFilters.Tables[0].Rows)
            {
                ICustomFilter filter = GetCustomFilterService();
                filter.Data2Object(row);
                filterObjects.Add(filter);
            }
            return filterObjects;
        }

        #region Data-Acess Methods

        public void InsertDb()
        {            
            // The repository's result is unboxed to long and stored as ID, so the new key is set
            // on DataModel.
            ID = (long)DBCustomFilterRepositor.AddNew(DataModel);
        }

        public void DeleteDb()
        {            
            // Deletes by ID, which is DataModel's key, so the filter must be inserted or loaded
            // first.
            DBCustomFilterRepositor.Delete(ID);
        }

        public void UpdateDb()
        {
            DBCustomFilterRepositor.Update(DataModel);

        }

        /// <summary>
        /// CustomFilterKey and UserKey must not be DBNull, while the nullable columns map DBNull to
        /// null. The name is written through Name into the old DataModel before the new model
        /// replaces it.
        /// </summary>
        public EctdCustomfilter Data2Object(DataRow row)
        {
            EctdCustomfilter filter = new EctdCustomfilter() {
                
                CustomFilterKey = long.Parse(row["CustomFilterKey"].ToString()),
                UserKey = long.Parse(row["UserKey"].ToString()),
                CustomFilterName = Name = row.Field<string>("CustomFilterName"),
                IchTemplateKey = row["ICHTemplateKey"] == DBNull.Value ? (long?)null : long.Parse(row["ICHTemplateKey"].ToString()),
                RegionalTemplateKey = row["RegionalTemplateKey"] == DBNull.Value ? (long?)null : long.Parse(row["RegionalTemplateKey"].ToString()),
                IsPublic = row["IsPublic"] == DBNull.Value ? (long?)null : long.Parse(row["IsPublic"].ToString()),
            };
            DataModel = filter;
            return filter;

        }
        #endregion
    }

    /// <summary>
    /// Typed wrapper over CollectionBase holding ICustomFilter items.
    /// </summary>
    public class CustomFilterCollection : CollectionBase
    {
        public ICustomFilter this[int index]
        {
            get
            {
                return (CustomFilter)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(ICustomFilter value)
        {
            return List.Add(value);
        }

        public int IndexOf(ICustomFilter value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, ICustomFilter value)
        {
            List.Insert(index, value);
        }

        public void Remove(ICustomFilter value)
        {
            List.Remove(value);
        }

        public bool Contains(ICustomFilter value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// Checks for a filter with the same name, ignoring case through ToLower. With no reference
        /// filter, any match counts. With one, a match counts only if its ID differs. For example,
        /// while renaming filter 7 to "Daily", a filter 7 named "daily" is skipped, but a filter 9
        /// named "DAILY" returns true.
        /// </summary>
        public bool Contains(string filterName, ICustomFilter referenceFilter)
        {
            foreach (ICustomFilter filter in List)
            {
                if (filter.Name.ToLower() == filterName.ToLower())
                {
                    if (referenceFilter == null)
                        return true;
                    else
                    {
                        if (referenceFilter.ID != filter.ID)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// GetFirst and GetLast return null on an empty collection.
        /// </summary>
        public ICustomFilter GetFirst()
        {
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        public ICustomFilter GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }
    }
}
