/*
 * Resolves each DB service from a new Unity container that DbTestSettings.ServiceContainer builds,
 * fills an entity by reflection in Filled, and inserts it through AddNew. For services that have
 * Find, RoundTrip reads the row back and compares one string property chosen by a selector. Calls
 * go through dynamic, so the same helpers serve every service type. A few dedicated tests cover
 * other cases: query formats given a value with an apostrophe, loading an application's edit locks
 * under a day-first culture, and the leaf node history repository. Rows are inserted and never
 * deleted.
 */
using System;
using System.Data;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Contract;
using Xunit;

namespace Backend.Tests.Db
{
    /// <summary>
    /// Each DB service as Unity gives it (DBServiceRegistration) writes a row through its insert
    /// procedure on PostgreSQL (db/postgresql) and, where it has Find, reads the row back.
    /// </summary>
    public class DbServiceRoundTripTests
    {
        /// <summary>
        /// AddNew-only tests pass when the insert returns a key above zero. The row is not read
        /// back.
        /// </summary>
        [Fact]
        public void AclBitmap_AddNew() => AddNew<IDBAclBitmapService, VelvovoAclBitmap>();

        [Fact]
        public void AclEntry_AddNew() => AddNew<IDBAclEntryService, VelvovoAclentry>();

        /// <summary>
        /// RoundTrip compares only the selected property. For example, AnnotationgroupName is
        /// filled as "xAnnotationgroupName" and must come back unchanged from Find.
        /// </summary>
        [Fact]
        public void AnnotationGroup_AddNewThenFind() => RoundTrip<IDBAnnotationGroupService, LmAnnotationgroup>(e => e.AnnotationgroupName);

        [Fact]
        public void AnnotationRelationship_AddNew() => AddNew<IDBAnnotationRelationshipService, LmAnnotationrelationship>();

        [Theory]
        [InlineData(typeof(IDBAnnotationGroupService))]
        [InlineData(typeof(IDBAnnotationRelationshipService))]
        [InlineData(typeof(IDBAnnotationService))]
        public void AnnotationQueries_MatchAValueWithAQuote(Type serviceType)
        {
            // The apostrophe lands inside the quoted '{0}' of the format, so exactly one row
            // matches only if the service keeps the value whole inside the literal. The ticks make
            // the name differ on every run.
            string name = "O'Neil " + DateTime.Now.Ticks;
            // The row is always inserted through the group service, whichever service the theory
            // case then queries with.
            long? key = Service<IDBAnnotationGroupService>().AddNew(new LmAnnotationgroup { AnnotationgroupName = name });
            // The service is resolved from a runtime Type, so its query methods are bound through
            // dynamic.
            dynamic service = DbTestSettings.ServiceContainer().Resolve(serviceType);
            const string sql = "select * from lm_annotationgroup where annotationgroup_name = '{0}' and annotationgroup_key = {1}";
            Assert.Single(((DataSet)service.Query3DataSet(sql, name, key.Value)).Tables[0].Rows);
            // The arguments fill {0}=name, {1}=key, {2}=key and {3}=1. The extra clause becomes
            // "key = key and 1 = 1", which is always true, so the same single row must come back.
            Assert.Single(((DataSet)service.Query5DataSet(sql + " and {1} = {2} and {3} = {3}", name, key.Value, key.Value, 1)).Tables[0].Rows);
        }

        [Fact]
        public void ApplicationHistory_AddNew() => AddNew<IDBApplicationHistoryService, EctdApplicationhistory>();

        [Fact]
        public void Application_AddNewThenFind() => RoundTrip<IDBApplicationService, EctdApplication>(e => e.ApplicationName);

        [Fact]
        public void Application_OneWithoutSubmissionsLoadsWithNoEditLocks()
        {
            // Execute1DataSet must return a set that holds an "ectd_editlock" table even when the
            // application has no submissions.
            dynamic service = Service<IDBApplicationService>();
            long? key = service.AddNew(Filled<EctdApplication>());
            DataSet loaded = service.Execute1DataSet(key.Value);
            Assert.Empty(loaded.Tables["ectd_editlock"].Rows);
        }

        [Fact]
        public void Application_UnderADayFirstCultureLoadsWithoutALockPastTheReleaseTime()
        {
            // Builds an application with one submission and a lock dated a minute ago, then
            // expects no row in ectd_editlock when the application loads under the en-GB day-first
            // culture.
            dynamic service = Service<IDBApplicationService>();
            long? key = service.AddNew(Filled<EctdApplication>());
            EctdSubmission submission = Filled<EctdSubmission>();
            submission.ApplicationKey = key.Value;
            long? submissionKey = Service<IDBSubmissionService>().AddNew(submission);
            // The submission key ties the lock to this application. FolderNodekey and LockBy are
            // fixed at 1.
            Service<IDBFolderNodeLockService>().AddFolderNodeLock(new FolderNodeLock { FolderNodekey = 1, SubmissionKey = submissionKey.Value, LockBy = 1, LockDate = DateTime.Now.AddMinutes(-1) });
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // CurrentCulture belongs to the running thread. The finally block restores it, so
            // later tests on the same thread keep the original culture even if the assertion
            // fails.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            try
            {
                DataSet loaded = service.Execute1DataSet(key.Value);
                Assert.Empty(loaded.Tables["ectd_editlock"].Rows);
            }
            finally
            {
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void AttrMapping_AddNew() => AddNew<IDBAttrMappingService, VelvovoAttrmapping>();

        [Fact]
        public void Bookmark_AddNew() => AddNew<IDBBookmarkService, LmBookmark>();

        [Fact]
        public void Comment_AddNewThenFind() => RoundTrip<IDBCommentService, EctdComment>(e => e.Subject);

        [Fact]
        public void CustomFilter_AddNewThenFind() => RoundTrip<IDBCustomFilterService, EctdCustomfilter>(e => e.CustomFilterName);

        [Fact]
        public void CustomStatus_AddNew() => AddNew<IDBCustomStatusService, VelvovoCustomstatus>();

        [Fact]
        public void DmsConfig_AddNew() => AddNew<IDBDmsConfigService, LmDmsconfig>();

        /// <summary>
        /// Each RoundTrip selector must name a string property, because the helper takes a
        /// Func&lt;T, string&gt;.
        /// </summary>
        [Fact]
        public void DmsDocument_AddNewThenFind() => RoundTrip<IDBDmsDocumentService, VelvovoDmsdocument>(e => e.Dms);

        [Fact]
        public void DmsRendition_AddNewThenFind() => RoundTrip<IDBDmsRenditionService, VelvovoDmsrendition>(e => e.ContentType);

        [Fact]
        public void DmsVersion_AddNewThenFind() => RoundTrip<IDBDmsVersionService, VelvovoDmsversion>(e => e.VersionId);

        [Fact]
        public void Document_AddNewThenFind() => RoundTrip<IDBDocumentService, IpubDocument>(e => e.Outputpdfversion);

        [Fact]
        public void EctdMetaData_AddNewThenFind() => RoundTrip<IDBEctdMetaDataService, EctdMetadata>(e => e.MetadataName);

        [Fact]
        public void EctdTemplate_AddNewThenFind() => RoundTrip<IDBEctdTemplateService, EctdTemplate>(e => e.TemplateName);

        [Fact]
        public void Hyperlink_AddNewThenFind() => RoundTrip<IDBHyperlinkService, LmHyperlink>(e => e.Linktext);

        [Fact]
        public void JobQueueHistory_AddNew() => AddNew<IDBJobQueueHistoryService, VelvovoJobqueuehistory>();

        [Fact]
        public void LeafNodeHistory_AddNew() => AddNew<IDBLeafNodeHistoryService, EctdLeafnodehistory>();

        [Fact]
        public void LeafRelation_AddNew() => AddNew<IDBLeafRelationService, LmLeafrelation>();

        [Fact]
        public void LinkAttribute_AddNewThenFind() => RoundTrip<IDBLinkAttributeService, LmLinkattribute>(e => e.Author);

        [Fact]
        public void LinkGroup_AddNewThenFind() => RoundTrip<IDBLinkGroupService, LmLinkgroup>(e => e.LinkgroupName);

        [Fact]
        public void LinkRelationship_AddNew() => AddNew<IDBLinkRelationshipService, LmLinkrelationship>();

        [Fact]
        public void MetaDataEntries_AddNewThenFind() => RoundTrip<IDBMetaDataEntriesService, IpubMetadataentRy>(e => e.Metadataentryname);

        [Fact]
        public void MetaDataMaster_AddNewThenFind() => RoundTrip<IDBMetaDataMasterService, MetadataMaster>(e => e.MetaDataName);

        [Fact]
        public void MetaDataName_AddNewThenFind() => RoundTrip<IDBMetaDataNameService, VelvovoMetadataname>(e => e.Name);

        [Fact]
        public void MissingData_AddNewThenFind() => RoundTrip<IDBMissingDataService, VelvovoMissingdata>(e => e.Nodename);

        [Fact]
        public void MyReview_AddNewThenFind() => RoundTrip<IDBMyReviewService, VelvovoMyreview>(e => e.Comments);

        [Fact]
        public void NodeGroup_AddNewThenFind() => RoundTrip<IDBNodeGroupService, EctdNodegroup>(e => e.ParentTemplateNodeId);

        [Fact]
        public void Node_AddNewThenFind() => RoundTrip<IDBNodeService, IpubNode>(e => e.NodeNumber);

        [Fact]
        public void ObjectTree_AddNewThenFind() => RoundTrip<IDBObjectTreeService, VelvovoObjecttree>(e => e.Info);

        [Fact]
        public void ProcessLog_AddNew() => AddNew<IDBProcessLogService, VelvovoProcesslog>();

        [Fact]
        public void Products_AddNew() => AddNew<IDBProductsService, VelvovoProduct>();

        [Fact]
        public void Property_AddNew() => AddNew<IDBPropertyService, VelvovoProperty>();

        [Fact]
        public void PubMetaData_AddNewThenFind() => RoundTrip<IDBPubMetaDataService, IpubMetadata>(e => e.Metadataname);

        [Fact]
        public void RegistryValue_AddNew() => AddNew<IDBRegistryValueService, VelvovoRegistryValue>();

        [Fact]
        public void SubmissionHistory_AddNew() => AddNew<IDBSubmissionHistoryService, EctdSubmissionhistory>();

        [Fact]
        public void SubPubMapping_AddNew() => AddNew<IDBSubPubMappingService, VelvovoSubpubmapping>();

        [Fact]
        public void TableEntryNodes_AddNew() => AddNew<IDBTableEntryNodesService, IpubTableentrynode>();

        [Fact]
        public void Tab_AddNew() => AddNew<IDBTabService, IpubTab>();

        [Fact]
        public void Profile_AddNewThenFind() => RoundTrip<IDBProfileService, ValProfile>(e => e.Name);

        [Fact]
        public void SkippedRule_AddNewThenFind() => RoundTrip<IDBSkippedRuleService, ValSkippedRule>(e => e.RuleName);

        [Fact]
        public void UserMapping_AddNew() => AddNew<IDBUserMappingService, VelvovoUsermapping>();

        [Fact]
        public void Volume_AddNewThenFind() => RoundTrip<IDBVolumeService, IpubVolume>(e => e.VolumeName);

        [Fact]
        public void LeafNodeHistory_RepositoryReadsBackTheHistoryOfOneLeaf()
        {
            // Uses the repository directly rather than a service, with the same container setup.
            var repository = DbTestSettings.ServiceContainer().Resolve<VELTATIA.TRS.WCF.DB.Repository.Interface.IDBLeafNodeHistoryRepository>();
            EctdLeafnodehistory entry = Filled<EctdLeafnodehistory>();
            // A ticks value as the leaf key means no other row shares it, which is what lets
            // Assert.Single hold across repeated runs.
            entry.LeafNodeKey = DateTime.Now.Ticks;
            repository.AddNew(entry);
            Assert.Single(repository.GetLeafNodesHistory(entry.LeafNodeKey).Tables[0].Rows);
        }

        /// <summary>
        /// Returns dynamic because AddNew and Find have different parameter and return types on
        /// each service. Every call builds a new container.
        /// </summary>
        private static dynamic Service<TService>()
        {
            return DbTestSettings.ServiceContainer().Resolve<TService>();
        }

        /// <summary>
        /// An entity whose text properties hold "x" + their name, numbers 1 (deleted marks 0, the publication key -7) and dates now.
        /// </summary>
        private static T Filled<T>() where T : new()
        {
            // The type needs a public parameterless constructor, hence the new() constraint.
            T entity = new T();
            // Properties whose names end in "Deleted", in any case, are skipped and keep their
            // default, so inserted rows are not marked deleted. Read-only properties are skipped
            // too.
            foreach (var property in typeof(T).GetProperties().Where(p => p.CanWrite && !p.Name.EndsWith("Deleted", StringComparison.OrdinalIgnoreCase)))
            {
                // Nullable types are unwrapped, so a long? property gets the same value as a long.
                // Other types, such as bool or decimal, are left at their default.
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                // Strings get "x" plus the property name. For example, Subject becomes "xSubject",
                // which makes each compared value easy to tell apart.
                if (type == typeof(string)) property.SetValue(entity, "x" + property.Name);
                // A key no publication has: another test's publication (key 1, say) keeps only its own rows.
                else if (property.Name == "PublicationKey") property.SetValue(entity, Convert.ChangeType(-7, type));
                else if (type == typeof(long) || type == typeof(int) || type == typeof(short) || type == typeof(double)) property.SetValue(entity, Convert.ChangeType(1, type));
                else if (type == typeof(DateTime)) property.SetValue(entity, DateTime.Now);
            }
            return entity;
        }

        private static void AddNew<TService, T>() where T : new()
        {
            long? key = Service<TService>().AddNew(Filled<T>());
            // A null key makes the lifted comparison false, so a failed insert also fails the
            // test.
            Assert.True(key > 0);
        }

        private static void RoundTrip<TService, T>(Func<T, string> text) where T : new()
        {
            dynamic service = Service<TService>();
            T entity = Filled<T>();
            long? key = service.AddNew(entity);
            // If Find returns null, the selector on the next line throws, so a missing row fails
            // the test as well.
            T found = service.Find(key.Value);
            Assert.Equal(text(entity), text(found));
        }
    }
}
