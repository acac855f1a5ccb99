/*
 * Combines a metadata name, a metadata value and a submission/publication mapping into one entry,
 * each held by a service object from a Unity factory and created lazily once per instance. Entries
 * are filled either by Initialize from existing objects or by Db2Object from one joined DataRow.
 * Only the value record is written back: InsertDb copies the name and mapping keys onto it first,
 * while UpdateDb and DeleteDb act on it alone. The GetAllActive methods query active mappings by
 * publication, application or submission, or for all when the argument is null, and turn each row
 * into a new entry.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.DB.Interface.Tables;
using System.Data;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    /// <summary>
    /// Summary description for IMetadataNameValue.
    /// </summary>
    public class MetadataNameValue : IMetadataNameValue
    {
        private object _tag = null;
        private object _owner = null;


        //***********************
        // DEPENDENCIES
        //***********************
        private IMetadataName _metadataNameService;
        [global::Unity.Dependency]
        public Func<IMetadataName> GetMetadataNameService { get; set; }
        protected IMetadataName MetadataNameService
        {
            get
            {
                // The factory is called on the first access only; without an injected factory the
                // property stays null.
                if (_metadataNameService == null && GetMetadataNameService != null)
                {
                    _metadataNameService = GetMetadataNameService();
                }
                return _metadataNameService;
            }
        }
        private IMetadataValue _metadataValueService;
        [global::Unity.Dependency]
        public Func<IMetadataValue> GetMetadataValueService { get; set; }


        public IMetadataValue MetadataValueService
        {
            get
            {
                if (_metadataValueService == null && GetMetadataValueService != null)
                {
                    _metadataValueService = GetMetadataValueService();
                }
                return _metadataValueService;
            }
        }
        private ISubPubMapping _subPubMappingService;
        [global::Unity.Dependency]
        public Func<ISubPubMapping> GetSubPubMapping { get; set; }

        public ISubPubMapping SubPubMappingService
        {
            get
            {
                if (_subPubMappingService == null && GetSubPubMapping != null)
                {
                    _subPubMappingService = GetSubPubMapping();
                }
                return _subPubMappingService;
            }
        }

        /// <summary>
        /// Reading these public properties triggers the lazy creation of the service they expose.
        /// </summary>
        public IMetadataName MetadataName
        {
            get { return MetadataNameService; }
        }

        public IMetadataValue MetadataValue
        {
            get { return MetadataValueService; }
        }

        public ISubPubMapping SubPubMapping
        {
            get { return SubPubMappingService; }
        }

        public object Tag
        {
            get { return _tag; }
            set { _tag = value; }
        }

        public object Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }
        private DataRow _dataRow;

        [global::Unity.InjectionConstructor]
        public MetadataNameValue()
        {
        }

        [global::Unity.Dependency]
        public Func<IMetadataNameValue> CreateMetadataNameValue { get; set; }
        /// <summary>
        /// Copies the models of the given name and mapping into this entry's own services rather
        /// than keeping the passed objects, then stores the value text.
        /// </summary>
        public void Initialize(IMetadataName mName, string mValue, ISubPubMapping subPub)
        {
            MetadataNameService.DataModel = mName.DataModel;
            SubPubMappingService.DataModel = subPub.DataModel;
            MetadataValueService.Value = mValue;
        }
        public void Db2Object(DataRow row)
        {
            // The same row feeds all three conversions, so it must carry the columns of the name,
            // value and mapping models. MetadataName.Data2Object only returns the model, which is
            // why each result is assigned explicitly.
            _dataRow = row;
            MetadataNameService.DataModel = MetadataNameService.Data2Object(row);
            MetadataValueService.DataModel = MetadataValueService.Data2Object(row);
            SubPubMappingService.DataModel = SubPubMappingService.Data2Object(row);
        }


        // Insert the object to the DB
        public void InsertDb()
        {
            // The keys are copied before the insert so the value row points at its name and
            // mapping; a name whose MetadataNameKey is null makes .Value throw
            // InvalidOperationException.
            MetadataValueService.MetadataNameKey = MetadataNameService.MetadataNameKey.Value;
            MetadataValueService.SubPubMappingKey = SubPubMappingService.DataModel.SubPubMappingKey;
            MetadataValueService.InsertDb();
        }
        // Delete the object in the DB
        public void DeleteDb()
        {
            // Deletes the value record only; the name and the mapping stay in place.
            MetadataValueService.DeleteDb();
        }
        // Update the object in the DB
        public void UpdateDb()
        {
            MetadataValueService.UpdateDb();
        }

        public DataSet GetAllActiveDataSet(IPubPublication pub)
        {
            // This empty DataSet is replaced in both branches.
            DataSet ds = new DataSet();
            if (pub != null)
            {
                // A publication narrows the query to its key; null selects active metadata for all
                // publications.
                ds = SubPubMappingService.GetActiveSubPubMetadatasForPublication(pub.DataModel.PublicationKey);
            }
            else
            {
                ds = SubPubMappingService.GetActiveSubPubMetadatasForAllPublication();
            }
            return ds;
        }

        public CollectionBase GetAllActive(IPubPublication pub)
        {
            DataSet ds = GetAllActiveDataSet(pub);
            MetadataNameValueCollection coll = new MetadataNameValueCollection();
            // Only the first table is read; each row gets its own entry from the factory, so
            // entries do not share services.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IMetadataNameValue nameValue = CreateMetadataNameValue();
                nameValue.Db2Object(row);
                coll.Add(nameValue);
            }
            return coll;
        }

        /// <summary>
        /// Same pattern as the publication overload, keyed by ApplicationKey.
        /// </summary>
        public DataSet GetAllActiveDataSet(IISMEctdApplication app)
        {
            DataSet ds = new DataSet();
            if (app != null)
            {
                ds = SubPubMappingService.GetActiveSubPubMetadatasForApplication(app.DataModel.ApplicationKey);
            }
            else
            {
                ds = SubPubMappingService.GetActiveSubPubMetadatasForAllApplication();
            }
            return ds;
        }

        public CollectionBase GetAllActive(IISMEctdApplication app)
        {
            DataSet ds = GetAllActiveDataSet(app);
            MetadataNameValueCollection coll = new MetadataNameValueCollection();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IMetadataNameValue nameValue = CreateMetadataNameValue();
                nameValue.Db2Object(row);
                coll.Add(nameValue);
            }
            return coll;
        }

        /// <summary>
        /// Same pattern again, keyed by SubmissionKey.
        /// </summary>
        public DataSet GetAllActiveDataSet(IEctdSubmission subm)
        {
            DataSet ds = new DataSet();
            if (subm != null)
            {
                ds = SubPubMappingService.GetActiveSubPubMetadatasForSubmission(subm.DataModel.SubmissionKey);
            }
            else
            {
                ds = SubPubMappingService.GetActiveSubPubMetadatasForAllSubmission();
            }
            return ds;
        }

        public CollectionBase GetAllActive(IEctdSubmission subm)
        {
            DataSet ds = GetAllActiveDataSet(subm);
            MetadataNameValueCollection coll = new MetadataNameValueCollection();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                IMetadataNameValue nameValue = CreateMetadataNameValue();
                nameValue.Db2Object(row);
                coll.Add(nameValue);
            }
            return coll;
        }

        public string[] GetAllActiveMetadataValue(string metadataName)
        {
            DataSet ds = SubPubMappingService.GetActiveSubPubMetadataValues(metadataName);
            System.Collections.ArrayList list = new ArrayList();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // Keeps the first column of each row as text; no rows gives an empty array.
                list.Add(row[0].ToString());
            }
            return (string[])list.ToArray(typeof(string));
        }

    }
}
