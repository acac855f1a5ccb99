/*
 * Custom attributes of a submission are loaded and saved through a repository, each holding its
 * fields in one EctdCustomattribute DataModel. GetCustomAttributeList reads the submission's rows
 * from a DataSet table named "EctdCustomattribute". For each row it gets a new attribute from the
 * injected factory, fills it with Data2Object and collects it in a typed
 * CustomAttributeCollection. InsertDb, UpdateDb and DeleteDb pass the current DataModel or its key
 * to the repository, which is created lazily on first use.
 */
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using System.Data;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for CustomAttribute.
    /// </summary>
    public class CustomAttribute : IdObject, ICustomAttribute, IWCFObject<EctdCustomattribute>
    {
        private IServiceHelper _serviceHelper;
        private IDBCustomAttributeRepository _dbCustomAttributeRepository;
        /// <summary>
        /// ID reads and writes the key inside DataModel, so loading a new row changes it.
        /// </summary>
        public override long ID
        {
            get
            {
                return this.DataModel.CustomAttributeKey;
            }
            set
            {
                this.DataModel.CustomAttributeKey = value;
            }
        }

        public EctdCustomattribute DataModel { get; set; } = new EctdCustomattribute();

        public CustomAttribute()
        {
        }

        /// <summary>
        /// Returns an empty collection, never null, when the DataSet is null or lacks the
        /// "EctdCustomattribute" table.
        /// </summary>
        public CollectionBase GetCustomAttributeList(long submissionKey)
        {
            DataSet customAttributeList = DBCustomAttributeRepository.GetCustomAttributeBySubmission(submissionKey);
            CustomAttributeCollection attributeCollection = new CustomAttributeCollection();
            if (customAttributeList?.Tables.Contains("EctdCustomattribute") ?? false)
                foreach (DataRow row in customAttributeList.Tables["EctdCustomattribute"].Rows)
                {
                    ICustomAttribute attribute = GetCustomAttribute();
                    attribute.Data2Object(row);
                    // The collection only accepts CustomAttribute, so the factory's result is cast
                    // to that class.
                    attributeCollection.Add(attribute as CustomAttribute);
                }
            return attributeCollection;
        }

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

        [Dependency]
        public Func<IDBCustomAttributeRepository> GetDBCustomAttributeRepository { get; set; }
        /// <summary>
        /// Resolved on first use and then reused by every data method.
        /// </summary>
        protected IDBCustomAttributeRepository DBCustomAttributeRepository
        {
            get
            {
                if (_dbCustomAttributeRepository == null && GetDBCustomAttributeRepository != null)
                {
                    _dbCustomAttributeRepository = GetDBCustomAttributeRepository();
                }
                return _dbCustomAttributeRepository;
            }
        }

        /// <summary>
        /// Factory called once per row by GetCustomAttributeList.
        /// </summary>
        [Dependency]
        public Func<ICustomAttribute> GetCustomAttribute { get; set; }

        #region Data-Acess Methods
        public void InsertDb()
        {
            // The key returned by the repository is stored so later UpdateDb and DeleteDb calls
            // target the new row.
            DataModel.CustomAttributeKey = Convert.ToInt64(DBCustomAttributeRepository.AddNew(DataModel));
        }

        public void DeleteDb()
        {            
            DBCustomAttributeRepository.Delete(this.DataModel.CustomAttributeKey);
        }


        public void UpdateDb()
        {            
            DBCustomAttributeRepository.Update(DataModel);
        }

        /// <summary>
        /// CustomAttributeKey must be present, because parsing DBNull throws. A DBNull
        /// SubmissionKey becomes null, and the two text columns come back null when DBNull. The new
        /// model replaces DataModel.
        /// </summary>
        public EctdCustomattribute Data2Object(DataRow row)
        {
            EctdCustomattribute attribute = new EctdCustomattribute()
            {

                CustomAttributeKey = long.Parse(row["CustomAttributeKey"].ToString()),
                SubmissionKey = row["SubmissionKey"] == DBNull.Value ? (long?)null : long.Parse(row["SubmissionKey"].ToString()),
                CustomValue = row.Field<string>("CustomValue"),
                DmsAttribute = row.Field<string>("DmsAttribute")
            };
            DataModel = attribute;
            return attribute;
        }
        #endregion

    }

    /// <summary>
    /// Typed wrapper over CollectionBase holding CustomAttribute items.
    /// </summary>
    public class CustomAttributeCollection : CollectionBase
    {

        public CustomAttribute this[int index]
        {
            get
            {
                return (CustomAttribute)List[index];
            }
            set
            {
                List[index] = value;
            }
        }

        public int Add(CustomAttribute value)
        {
            return List.Add(value);
        }

        public int IndexOf(CustomAttribute value)
        {
            return List.IndexOf(value);
        }

        public void Insert(int index, CustomAttribute value)
        {
            List.Insert(index, value);
        }

        public void Remove(CustomAttribute value)
        {
            List.Remove(value);
        }

        public bool Contains(CustomAttribute value)
        {
            return List.Contains(value);
        }

        /// <summary>
        /// GetFirst and GetLast return null on an empty collection instead of throwing.
        /// </summary>
        public CustomAttribute GetFirst()
        {
            if (Count > 0)
                return this[0];
            else
                return null;
        }

        public CustomAttribute GetLast()
        {
            if (Count > 0)
                return this[Count - 1];
            else
                return null;
        }
    }
}
