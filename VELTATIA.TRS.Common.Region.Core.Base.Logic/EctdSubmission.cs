/*
 * Represents one submission: its keys come from a domain data model, and related data loads on
 * demand, such as its application, regional template, metadata records, metadata name/value pairs
 * and publication mappings. Each loader asks a lazily resolved repository for a DataSet and turns
 * every row of the first table into a new object built by an injected factory. It then returns
 * those objects as a typed collection. Template type and version come from the in-memory
 * RootNodeGroup tree when that is set, or else from a database lookup by submission key. A missing
 * type or version throws. Several methods return other submissions found by database queries
 * rather than data about this instance, and insert, update and delete all throw.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class EctdSubmission : IdObject, IEctdSubmission
    {
        [Dependency]
        public Func<IMetadataNameValue> CreateMetadataNameValue { get; set; }

        [Dependency]
        public Func<IISMEctdApplication> CreateISMEctdApplication { get; set; }

        [Dependency]
        public Func<IEctdSubmission> CreateSubmission { get; set; }

        [Dependency]
        public Func<EctdMetadata> CreateEctdMetadata { get; set; }

        [Dependency]
        public Func<PubPublication> CreatePubPublication { get; set; }

        [Dependency]
        public Func<SubPubMapping> CreateSubPubMapping { get; set; }

        [Dependency]
        public Func<IISMEctdTemplate> CreateISMEctdTemplate { get; set; }

        [Dependency]
        public Func<IDBSubmissionRepository> GetDBSubmissionRepository { get; set; }
        private IDBSubmissionRepository _dbSubmissionRepository;
        /// <summary>
        /// Resolved from the injected factory on first use and cached. The application and template
        /// repositories below follow the same pattern, and each stays null when no factory was
        /// injected.
        /// </summary>
        protected IDBSubmissionRepository DBSubmissionRepository
        {
            get
            {
                if (_dbSubmissionRepository == null && GetDBSubmissionRepository != null )
                {
                    _dbSubmissionRepository = GetDBSubmissionRepository();
                }
                return _dbSubmissionRepository;
            }
        }

        [Dependency]
        public Func<IDBApplicationRepository> GetDBApplicationRepository { get; set; }
        private IDBApplicationRepository _dbApplicationRepository;
        protected IDBApplicationRepository DBApplicationRepository
        {
            get
            {
                if (_dbApplicationRepository == null && GetDBApplicationRepository != null)
                {
                    _dbApplicationRepository = GetDBApplicationRepository();
                }
                return _dbApplicationRepository;
            }
        }

        [Dependency]
        public Func<IDBEctdTemplateRepository> GetDBEctdTemplateRepository { get; set; }
        private IDBEctdTemplateRepository _dbEctdTemplateRepository;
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

        #region IEctdSubmission

        /// <summary>
        /// ID (SubmissionKey).
        /// </summary>
        public override long ID { get { return this.DataModel.SubmissionKey; } set { this.DataModel.SubmissionKey = value; } }

        /// <summary>
        /// ApplicationKey.
        /// </summary>
        public long ApplicationKey { get { return this.DataModel.ApplicationKey; } set { this.DataModel.ApplicationKey = value; } }

        /// <summary>
        /// SequenceNumber
        /// </summary>
        public long? SequenceNumber { get { return this.DataModel.SequenceNumber; } set { this.DataModel.SequenceNumber = value; } }

        /// <summary>
        /// Get/set RootNodeGroup.
        /// </summary>
        public INodeGroup RootNodeGroup { get; set; }

        private string _region;
        /// <summary>
        /// Region and Version are filled together by one REGIONAL lookup and then cached, so
        /// reading either one fills both fields. The fields themselves are the out arguments, so a
        /// lookup that finds a type but an empty version still leaves that type in _region before
        /// it throws. A later Region read then returns that type, while Version retries. The cache
        /// is not cleared if RootNodeGroup is set afterwards.
        /// </summary>
        public string Region
        {
            get
            {
                if (_region == null)
                {
                    GetTemplateInfo("REGIONAL", out _region, out _version);
                }
                return _region;
            }
        }

        private string _version;
        public string Version
        {
            get
            {
                if (_version == null)
                {
                    GetTemplateInfo("REGIONAL", out _region, out _version);
                }
                return _version;
            }
        }

        public string ICHVersion
        {
            get
            {
                // ICH and ELNEREN versions are not cached. Each read repeats the lookup, which is a
                // database query when RootNodeGroup is null.
                GetTemplateInfo("ICH", out string _, out string iCHVersion);
                return iCHVersion;
            }
        }

        public string ELNERENVersion
        {

            get
            {
                // Only the version is kept, and the type returned by the lookup is discarded.
                GetTemplateInfo("ELNEREN", out string _, out string elnerenVersion);
                return elnerenVersion;
            }
        }
        #endregion
        #region IWCFObject

        /// <summary>
        /// Starts as an empty model. ID, ApplicationKey and SequenceNumber read and write through
        /// it, and Data2Object replaces it.
        /// </summary>
        public Common.Data.Domain.EctdSubmission DataModel { get; set; } = new Common.Data.Domain.EctdSubmission();

        #endregion

        /// <summary>
        /// _application is preset by the application constructor or filled by GetApplication, and
        /// _regionTemplate is filled by GetRegionTemplate.
        /// </summary>
        private IISMEctdApplication _application = null;
        private IISMEctdTemplate _regionTemplate = null;

        #region Constructor

        /// <summary>
        /// This is the constructor the Unity container uses. Instances created with new instead
        /// keep their [Dependency] factory properties null.
        /// </summary>
        [InjectionConstructor]
        public EctdSubmission()
        {
        }

        /// <summary>
        /// Seeds the cached application, so GetApplication returns it without a repository query.
        /// </summary>
        public EctdSubmission(IISMEctdApplication application)
        {
            _application = application;
        }

        #endregion

        public override bool Equals(object obj)
        {
            // Equal when this SubmissionKey matches the other object's ID. A null or
            // non-IEctdSubmission argument gives a null right side, so the comparison is false.
            return this.DataModel.SubmissionKey == (obj as IEctdSubmission)?.ID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// GetApplication.
        /// </summary>
        /// <returns></returns>
        public IISMEctdApplication GetApplication()
        {
            // Loaded once by this submission's key and cached for later calls.
            if (_application == null)
            {
                var data = DBApplicationRepository.GetApplicationBySubmissionKey(this.ID);
                IISMEctdApplication app = CreateISMEctdApplication();
                app.DataModel = data;
                _application = app;
            }
            return _application;
        }

        /// <summary>
        /// GetRegionTemplate.
        /// </summary>
        /// <returns></returns>
        public IISMEctdTemplate GetRegionTemplate()
        {
            if (_regionTemplate == null)
            {
                var data = DBEctdTemplateRepository.GetRegionTemplateForSubmission(this.ID);
                // When no template is found, null is returned and nothing is cached, so each later
                // call queries again.
                if (data != null)
                {
                    IISMEctdTemplate template = CreateISMEctdTemplate();
                    template.DataModel = data;
                    _regionTemplate = template;
                }
                else
                {
                    return null;
                }
            }

            return _regionTemplate;
        }

        /// <summary>
        /// GetEctdMetadata.
        /// </summary>
        /// <param name="metadataName"></param>
        /// <returns></returns>
        public CollectionBase GetEctdMetadata(string metadataName)
        {
            // Each row of the first table becomes an EctdMetadata through Data2Object, which also
            // keeps the source row. An empty table gives an empty collection.
            var dataResult = DBSubmissionRepository.GetEctdMetasBySubKeyAndMetaName(this.ID, metadataName);
            EctdMetadataCollection ecc = new EctdMetadataCollection();
            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var e = CreateEctdMetadata();
                e.Data2Object(row);
                ecc.Add(e);
            }
            return ecc;
        }

        public CollectionBase GetDeletedEctdMetadata(string metadataName)
        {
            // Same conversion as GetEctdMetadata, but over the metadata the repository reports as
            // deleted for this submission and name.
            var dataResult = DBSubmissionRepository.GetAllDeletedMetasBySubKeyAndMetaName(this.ID, metadataName);
            EctdMetadataCollection ecc = new EctdMetadataCollection();
            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var e = CreateEctdMetadata();
                e.Data2Object(row);
                ecc.Add(e);
            }
            return ecc;
        }

        public CollectionBase GetAllEctdMetadata()
        {
            // All metadata of this submission regardless of name, converted the same way.
            var dataResult = DBSubmissionRepository.GetAllMetaDatasBySubmissionKey(this.ID);
            EctdMetadataCollection ecc = new EctdMetadataCollection();
            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var e = CreateEctdMetadata();
                e.Data2Object(row);
                ecc.Add(e);
            }
            return ecc;
        }

        public MetadataNameValueCollection GetAllMetadataNameValues()
        {
            var dataResult = DBSubmissionRepository.GetAllMetaNameValuesBySubKey(this.ID);
            var mnvs = new MetadataNameValueCollection();
            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                // Name/value pairs are filled through Db2Object rather than Data2Object.
                var mnv = CreateMetadataNameValue();
                mnv.Db2Object(row);
                mnvs.Add(mnv);
            }
            return mnvs;
        }

        /// <summary>
        /// GetMappedPublications.
        /// </summary>
        /// <returns></returns>
        public CollectionBase GetMappedPublications()
        {
            // Each row becomes a PubPublication, kept in the order the repository returns the
            // rows.
            var eps = new PubPublicationCollection();
            var dataResult = DBSubmissionRepository.GetMappedPublicationsBySubKey(this.ID);

            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var pubPublication = CreatePubPublication();
                pubPublication.Data2Object(row);
                eps.Add(pubPublication);
            }
            return eps;
        }

        public CollectionBase GetSubPubMappings()
        {
            // Same row-to-object pattern, applied to this submission's submission-to-publication
            // mapping rows.
            SubPubMappingCollection subPubMappings = new SubPubMappingCollection();
            var dataResult = DBSubmissionRepository.GetSubPubMappingBySubKey(this.ID);

            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var item = CreateSubPubMapping();
                item.Data2Object(row);
                subPubMappings.Add(item);
            }

            return subPubMappings;
        }

        public void GetTemplateInfo(string category, out string type, out string version)
        {
            string name;
            // Overload for callers that don't need the template name, which is discarded.
            GetTemplateInfo(category, out type, out version, out name);
        }

        public void GetTemplateInfo(string category, out string type, out string version, out string name)
        {
            // The outputs start as null, so a missing group, template or row falls through to the
            // check at the end.
            type = null;
            version = null;
            name = null;
            // With a node tree loaded, the answer comes from memory. Otherwise the repository is
            // queried by SubmissionKey and category.
            if (this.RootNodeGroup != null)
            {
                var group = GetNodeGroup(category);
                if (group != null)
                {
                    var template = group.Template;
                    if (template != null)
                    {
                        // The as-casts leave type or version null when the template's value is not
                        // a string, which then triggers the exception below.
                        type = template.Type as string;
                        version = template.Version as string;
                        name = template.Name;
                    }
                }
            }
            else
            {
                // Only the first row is used, and a null table or one with no rows leaves all
                // outputs null.
                DataTable table = DBEctdTemplateRepository.GetTemplateInfo(DataModel.SubmissionKey, category);
                if (table?.Rows.Count > 0)
                {
                    // The as-cast turns DBNull column values into null.
                    type = table.Rows[0]["Type"] as string;
                    version = table.Rows[0]["Version"] as string;
                    name = table.Rows[0]["TemplateName"] as string;
                }
            }
            // Type and version are required but the name is not, so a template with an empty name
            // passes. For example, category ICH with no matching group throws with 'ICH' and this
            // submission's ID in the message.
            if (StringHelper.IsNullOrEmpty(type, true) || StringHelper.IsNullOrEmpty(version, true))
            {
                throw new Exception($"Unable to get '{category}' template information of Submission '{this.ID}'.");
            }
        }

        public INodeGroup GetNodeGroup(string category)
        {
            // Only direct children of RootNodeGroup are searched, and the first one whose template
            // category matches is returned. RootNodeGroup must be set, which GetTemplateInfo
            // checks before calling.
            foreach (INodeGroup nodeGroup in this.RootNodeGroup.NodeGroups)
            {
                if (nodeGroup.Template.Category == category)
                    return nodeGroup;
            }
            return null;
        }

        /// <summary>
        /// Does not use this submission's key: it returns every submission the repository reports
        /// as having no submission-publication mapping.
        /// </summary>
        public EctdSubmissionCollection GetAllNotInSubPubMapping()
        {
            EctdSubmissionCollection submissions = new EctdSubmissionCollection();
            var dataResult = DBSubmissionRepository.GetSubmissionsNotInSubPubMapping();

            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var data = CreateSubmission();
                data.DataModel = data.Data2Object(row);
                submissions.Add(data);
            }

            return submissions;

        }

        /// <summary>
        /// Like GetAllNotInSubPubMapping, this does not depend on this instance's key.
        /// </summary>
        public EctdSubmissionCollection GetAllWithNoMetadataValue()
        {
            EctdSubmissionCollection submissions = new EctdSubmissionCollection();
            var dataResult = DBSubmissionRepository.GetSubmissionsInSubPubMappingContainingNoMetaData();

            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var data = CreateSubmission();
                data.Data2Object(row);
                submissions.Add(data);
            }

            return submissions;

        }

        public CollectionBase GetForExplorer(CollectionBase metadataValues, IISMEctdApplication app)
        {
            var result = DBSubmissionRepository.GetSubmissionsOfAnApplicationInSubPubMapping(app.ID);

            // The SortedList keyed by submission key drops duplicate rows, keeping the first row
            // seen for each key, and yields ascending key order. For rows with keys 7, 3, 7 the
            // result is 3 then 7, and submission 7 is built from the first row with that key.
            SortedList keys = new SortedList();
            foreach (System.Data.DataRow dr in result.Tables[0].Rows)
            {
                // A null metadataValues turns filtering off; otherwise it must be a
                // MetadataValueCollection, because the as-cast gives null for any other type.
                // Filtering runs per row before de-duplication, so a submission is kept if any one
                // of its rows has a listed subpubmappingkey.
                if (metadataValues != null)
                {
                    var spmKey = Convert.ToInt64(dr["subpubmappingkey"]);
                    if (!(metadataValues as MetadataValueCollection).ContainsSubPubMappingKey(spmKey))
                    {
                        continue;
                    }
                }

                Int64 subKey = Convert.ToInt64(dr["submissionkey"]);
                if (keys.ContainsKey(subKey))
                {
                    continue;
                }

                var submission = CreateSubmission();
                submission.Data2Object(dr);
                keys[subKey] = submission;
            }

            EctdSubmissionCollection ecc = new EctdSubmissionCollection();
            ecc.AddRange(keys.Values);
            return ecc;
        }

        public CollectionBase GetExplorerNotDefined(StringCollection names, CollectionBase metadataValues, IISMEctdApplication app)
        {
            // The names are copied into a List<string> for the repository, and names must not be
            // null or Cast throws.
            var dataResult = DBSubmissionRepository.GetExplorerNotDefined(names.Cast<string>().ToList(), app.ID);
            EctdSubmissionCollection ecc = new EctdSubmissionCollection();
            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var sub = CreateSubmission();
                sub.Data2Object(row);
                ecc.Add(sub);
            }
            return ecc;
        }

        /// <summary>
        /// GetSubmissionsWithLaterMetadataUpdates.
        /// </summary>
        /// <param name="lastUpdateTime"></param>
        /// <returns></returns>
        public EctdSubmissionCollection GetSubmissionsWithLaterMetadataUpdates(DateTime lastUpdateTime)
        {
            EctdSubmissionCollection submissions = new EctdSubmissionCollection();
            // Returns other submissions whose metadata the repository reports as updated after
            // lastUpdateTime. This instance's key is not used.
            var dataResult = DBSubmissionRepository.GetSubWithMDLastUpdatesAfterSpecificDateTime(lastUpdateTime);

            foreach (System.Data.DataRow row in dataResult.Tables[0].Rows)
            {
                var data = CreateSubmission();
                data.DataModel = data.Data2Object(row);
                submissions.Add(data);
            }

            return submissions;

        }

        #region IRepository

        /// <summary>
        /// Submissions cannot be saved through this type: insert, delete and update each throw
        /// NotSupportedException.
        /// </summary>
        public void InsertDb()
        {
            throw new NotSupportedException();
        }

        public void DeleteDb()
        {
            throw new NotSupportedException();
        }

        public void UpdateDb()
        {
            throw new NotSupportedException();
        }

        #endregion
        #region IWCFObject

        public VELTATIA.TRS.Common.Data.Domain.EctdSubmission Data2Object(System.Data.DataRow row)
        {
            // Unlike EctdMetadata.Data2Object, this does not keep the source row; the new model
            // replaces DataModel and is returned.
            this.DataModel = row.ConvertToModel<VELTATIA.TRS.Common.Data.Domain.EctdSubmission>();
            return this.DataModel;
        }
        #endregion

    }
}
