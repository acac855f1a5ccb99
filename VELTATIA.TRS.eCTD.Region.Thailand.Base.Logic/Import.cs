/*
 * Imports this region's regional XML into the submission's Admin node group. SaveMetadata first
 * stores the single-valued fields, then creates one new child node per INN and per product name
 * found in the XML. Every value passes through SaveMetadataValueWithAuditTrail. That method also
 * stores a matching version value when a mapping exists, and writes an audit entry whose failure
 * is only logged. Services arrive through Unity property injection, mostly as Lazy wrappers
 * resolved on first use. ProcessLeaves wraps the shared leaf import so that any failure surfaces
 * as one generic exception.
 */
using VELTATIA.TRS.Common.Configuration.Base;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.eCTD.Agent.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Import;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using System;
using VELTATIA.TRS.Common.PDF.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using IImport = VELTATIA.TRS.eCTD.Core.Interface.Import.IImport;
using Unity;
using Unity;
using Unity.Resolution;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic.Xml;
using static VELTATIA.TRS.Common.Core.Logic.MetadataVariable;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using Path = System.IO.Path;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    using System;
    using System.Linq;
    using System.Reflection;
    using VELTATIA.TRS.Common.Logging.Timer;
    using VELTATIA.TRS.eCTD.Core.Base;
    using VELTATIA.TRS.eCTD.Core.Interface.Xml;
    using log4net;
    using LogManager = log4net.LogManager;
    using static VELTATIA.TRS.Common.Core.Logic.MetadataVariable;

    public class Import : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.Import, VELTATIA.TRS.eCTD.Region.Thailand.Base.Interface.IImport
    {
        /// <summary>
        /// Cast to this region's MetadataVariable class in each save method, so the registration
        /// must resolve to that class or the cast throws.
        /// </summary>
        [Dependency]
        public Lazy<IMetadataVariable> MetadataVariable { get; set; }

        [Dependency]
        public Lazy<IMetaData> MetadataService { get; set; }

        /// <summary>
        /// Cast to TemplateNodeId; its Inn and ProdName members name the templates from which the
        /// repeated INN and product-name nodes are created.
        /// </summary>
        [Dependency]
        public Lazy<ITemplateNodeId> TemplateNodeId { get; set; }

        /// <summary>
        /// Provides the sort-order calculation and the node creation used for the repeated fields.
        /// </summary>
        [Dependency]
        public Lazy<CommonLogic> CommonLogic { get; set; }

        #region Private Properties

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        private IServiceHelper _serviceHelper = null;

        /// <summary>
        /// Created from the injected factory on first read and then cached. It stays null when no
        /// factory was injected; the audit call that reads it sits inside a try block that logs
        /// failures.
        /// </summary>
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
        
        #endregion
        public Import(IImportApplication application, IXmlSubmission xmlSubmission) : base(application, xmlSubmission)
        {
        }
        /// <summary>
        /// Runs under the job timer. Single fields are saved first, then the repeated INN and
        /// product-name nodes.
        /// </summary>
        public override void SaveMetadata()
        {
          
            using (LogTimerFactory.JobProcessTimer(Log, "SaveMetadata"))
            {
                var assemblyNodeGroup = Submission?.Admin;
                // Admin is the node group that receives every saved value, so without it the
                // method saves nothing.
                if (assemblyNodeGroup == null) return;

                SaveSingleFieldMetadata(assemblyNodeGroup, RegionalXmlDocument);
                SaveMultipleFieldMetadata(assemblyNodeGroup, RegionalXmlDocument);
            }
        }

        /// <summary>
        /// The original exception is logged with its details, then replaced by a new exception with
        /// a fixed message and no inner exception. Callers therefore only learn that the leaf
        /// import failed.
        /// </summary>
        public override void ProcessLeaves()
        {
            using (LogTimerFactory.JobProcessTimer(Log, "ProcessLeaves"))
            {
                try
                {
                    base.ProcessLeaves();
                }
                catch (Exception ex)
                {
                    Log.Error($@"ProcessLeaves threw exception", ex);
                    throw new Exception("There is error when import leaf(s)");
                }
            }

        }

        /// <summary>
        /// Checks each known element by XPath and saves a value only when the element exists, using
        /// the fixed order from GetMetadataSortOrder. For example, the sequence type is stored with
        /// order 2 and the licensee with order 5. The eSubmission identifier is taken from the
        /// submission's application name rather than from the XML; it becomes null when Submission
        /// or its Application is null.
        /// </summary>
        protected virtual void SaveSingleFieldMetadata(INodeGroup envelopeNodeGroup, IXmlDocument regionalXmlDocument)
        {
            // Both casts require the injected objects to be this region's concrete types.
            var xmlDocument = (RegionalXmlDocument)regionalXmlDocument;
            var mdVariableService = (MetadataVariable)MetadataVariable.Value;

            var sourceApplication = xmlDocument.IsExistElement(xmlDocument.eSubmissionIdentifierXPath);
            if (sourceApplication)
            {
                var sortOrder = mdVariableService.GetMetadataSortOrder(mdVariableService.eSubmissionIdentifier);
                SaveMetadataValueWithAuditTrail(envelopeNodeGroup, mdVariableService.eSubmissionIdentifier, Submission?.Application?.Name, sortOrder);
            }


            var seqType = xmlDocument.IsExistElement(xmlDocument.SequenceTypeXPath);
            if (seqType)
            {
                var sortOrder = mdVariableService.GetMetadataSortOrder(mdVariableService.SequenceType);
                SaveMetadataValueWithAuditTrail(envelopeNodeGroup, mdVariableService.SequenceType, xmlDocument.SequenceType, sortOrder);
            }

            var applicant = xmlDocument.IsExistElement(xmlDocument.RegulatoryActivityLeadXPath);
            if (applicant)
            {
                var sortOrder = mdVariableService.GetMetadataSortOrder(mdVariableService.RegulatoryActivityLead);

                SaveMetadataValueWithAuditTrail(envelopeNodeGroup, mdVariableService.RegulatoryActivityLead, xmlDocument.RegulatoryActivityLead, sortOrder);
            }

            var sequenceDescription = xmlDocument.IsExistElement(xmlDocument.SequenceDescriptionXPath);
            if (sequenceDescription)
            {
                var sortOrder = mdVariableService.GetMetadataSortOrder(mdVariableService.SequenceDescription);

                SaveMetadataValueWithAuditTrail(envelopeNodeGroup, mdVariableService.SequenceDescription, xmlDocument.SequenceDescription, sortOrder);
            }

            var relatedSequence = xmlDocument.IsExistElement(xmlDocument.RelatedSequenceNumberXPath);
            if (relatedSequence)
            {
                var sortOrder = mdVariableService.GetMetadataSortOrder(mdVariableService.RelatedSequence);
                SaveMetadataValueWithAuditTrail(envelopeNodeGroup, mdVariableService.RelatedSequence, xmlDocument.RelatedSequenceNumber, sortOrder);
            }

            var licensee = xmlDocument.IsExistElement(xmlDocument.LicenseeXPath);
            if (licensee)
            {
                var sortOrder = mdVariableService.GetMetadataSortOrder(mdVariableService.Licensee);
                SaveMetadataValueWithAuditTrail(envelopeNodeGroup, mdVariableService.Licensee, xmlDocument.Licensee, sortOrder);
            }
        }

        /// <summary>
        /// For each INN and each product name in the XML, asks CommonLogic for a new sort order,
        /// passing 4 for INN and 5 for product name. It then adds a child node under the envelope
        /// group from the matching template and saves the value on that child with order 1.
        /// Duplicate values each get their own node. When AddNewNode returns null, that value is
        /// skipped without any message.
        /// </summary>
        protected virtual void SaveMultipleFieldMetadata(INodeGroup envelopeNodeGroup, IXmlDocument regionalXmlDocument)
        {
            var xmlDocument = (RegionalXmlDocument)regionalXmlDocument;
            var mdVariableService = (MetadataVariable)MetadataVariable.Value;
            var tempalteNode = (TemplateNodeId)TemplateNodeId.Value;
            var inns = xmlDocument.IsExistElement(xmlDocument.InnXPath);
            if (inns)
            {
                var innValues = xmlDocument.INNs;

                foreach (string value in innValues)
                {
                    var newOrder = CommonLogic.Value.GetNewSortOrderForMultipleValues(tempalteNode.Inn, envelopeNodeGroup, 4);

                    INodeGroup nodeGroup = CommonLogic.Value.AddNewNode(envelopeNodeGroup, tempalteNode.Inn, newOrder);

                    if (nodeGroup != null)
                    {
                        SaveMetadataValueWithAuditTrail(nodeGroup, mdVariableService.INNGenericName, value, 1);
                    }
                }
            }

            var productNames = xmlDocument.IsExistElement(xmlDocument.ProductNameXPath);
            if (productNames)
            {
                var piValues = xmlDocument.ProductNames;

                foreach (string value in piValues)
                {
                    var newOrder = CommonLogic.Value.GetNewSortOrderForMultipleValues(tempalteNode.ProdName, envelopeNodeGroup, 5);

                    INodeGroup nodeGroup = CommonLogic.Value.AddNewNode(envelopeNodeGroup, tempalteNode.ProdName, newOrder);

                    if (nodeGroup != null)
                    {
                        SaveMetadataValueWithAuditTrail(nodeGroup, mdVariableService.ProductName, value, 1);
                    }
                }
            }

        }

        /// <summary>
        /// Saves the value, then checks whether dataName is the target of a version mapping. With
        /// this region's mappings, saving "Sequence Type" finds the key "Sequence Type Version".
        /// The last known version for that value in the region's metadata file is then stored under
        /// that key with the same order. Fields without a mapping, such as Licensee, skip the
        /// version step. The audit is written last, so an audit failure does not stop the save.
        /// </summary>
        protected virtual void SaveMetadataValueWithAuditTrail(INodeGroup ng, string dataName, string newValue, long order)
        {
            var mdVariable = (MetadataVariable)MetadataVariable.Value;

            ng.SaveMetadataValue(dataName, newValue, order);
            // Version
            var mainKey = mdVariable.VersionMetadataMappings?
                              .Where(x => x.Value == dataName)
                              .Select(x => x.Key)
                              .FirstOrDefault();
            // A null or empty key means no version field is tied to this data name.
            if (!string.IsNullOrEmpty(mainKey))
            {
                var lastVersion = MetadataService.Value.GetLastVersionOfMetaData
                                 (dataName, newValue, MetadataService.Value.GetMetaDataFile(ng.OwnerSubmission.Region,
                                     ng.OwnerSubmission.RegionVersion));
                // When the metadata file yields no version for the value, nothing is written under
                // the version key.
                if (!string.IsNullOrEmpty(lastVersion))
                {
                    ng.SaveMetadataValue(mainKey, lastVersion, order);
                }
            }
            try
            {
                // Records the current user, the submission ID, the new value and the field name
                // against the submission-metadata audit object.
                ServiceHelper.AuditTrailService.Audit(new TrsHistory(Settings.User.Name, Submission.ID, (int)AuditTrailObject.SubmissionMetadata, "AuditTrail.SubmissionMetadata.Created.2", newValue, dataName));
            }
            catch (Exception ex)
            {
                // The exception is logged with the field, value and order, then swallowed, so the
                // import carries on.
                Log.Error($"Unable to save audit trail for Metadata: {dataName} - value: {newValue} - order: {order}", ex);
            }
        }
        #region Private Methods and Fields

        /// <summary>
        /// Static logger named after this class; the timer and error calls in this class resolve to
        /// it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #endregion
    }
}
