/*
 * Carries regional submission metadata forward from earlier sequences. InheritFirstDocMetadata
 * copies eight envelope fields from the latest inheriting submission. InheritICHMetadata clones
 * ICH metadata from each selected submission through the ICH package for its version, and
 * GetCumulativeRegionalMetadata builds an unsaved envelope for a new sequence from all the given
 * ones. SaveMetadata is the shared write step: it updates an existing metadata row or inserts a
 * new one. The envelope lookup and the single-field copy are virtual, so a region can change which
 * node group counts as the envelope and how a field is carried over.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using log4net;
using LogManager = log4net.LogManager;
using Unity;


#endregion Using Directives

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    /// <summary>
    /// Represents a Transaction for a Group of Operations
    /// </summary>
    public partial class Submission : Common.Region.Core.Base.Logic.Submission
    {
        /// <summary>
        /// Shared logger for the class. Here it records why the SpecificICHNodeGroup setting could
        /// not be read.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<INodeGroup, IAdminNodeGroup> CreateAdminNodeGroup { get; set; }
        /// <summary>
        /// Resolved on the first use of Value. It supplies the sort order for each metadata name
        /// and the name of the sequence number field.
        /// </summary>
        [Dependency]
        public Lazy<IMetadataVariable> MetadataVariable { get; set; }
        /// <summary>
        /// Gives access to the ICH packages that InheritICHMetadata looks up by version.
        /// </summary>
        [Dependency]
        public Lazy<ITrsApplication> TrsApplication { get; set; }
        #region Member Variables

        /// <summary>
        /// The settings
        /// </summary>
        private readonly ConfigurationSettings _settings = null;

        /// <summary>
        /// The application
        /// </summary>
        private readonly ApplicationBase _application = null;

        protected Common.Region.Core.Base.Logic.Submission _submission = null;
        #endregion Member Variables

        #region Constructors

        public Submission(ICreateSubmissionInfo createSubmissionInfo) : base(createSubmissionInfo) { }

        public Submission() : base() { }

        [Obsolete]
        protected Submission(ApplicationBase application)
        {
            // Unlike the public constructors, this one keeps the application and reads its
            // settings. A null application throws before any field is set.
            if (application == null)
                throw new NullReferenceException("Application is null");
            _application = application;
            _settings = _application.Settings as ConfigurationSettings;
        }

        #endregion Constructors

        public override void InheritFirstDocMetadata(ISubmission[] inheritingSubmissions)
        {
            // The highest SequenceNumber wins: with sequences 0, 3 and 1 the source is 3. An empty
            // array gives null and nothing is copied.
            var inheritingSubmission = inheritingSubmissions.OrderByDescending(s => s.SequenceNumber).FirstOrDefault();
            if (inheritingSubmission == null)
            {
                return;
            }

            var inheritingSubmissionEnvelope = inheritingSubmission.RegionalNodeGroup;

            var metadataVariable = new FdrdMetadataVariable();

            var docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.Docbase);

            // md is the target field on this submission, or null when it has none yet, in which
            // case SaveMetadata inserts it with the order given as the last argument.
            var md = (RegionalNodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariable.Docbase);
            // Only non-empty source values are written, so an existing value on this submission is
            // kept when the source has none.
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.Docbase, docbaseMetadataValue, 7);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.ProductCode);

            md = (RegionalNodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariable.ProductCode);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.ProductCode, docbaseMetadataValue, 8);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.Market);

            md = (RegionalNodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariable.Market);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.Market, docbaseMetadataValue, 1);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.HealthAuthority);

            md = (RegionalNodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariable.HealthAuthority);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.HealthAuthority, docbaseMetadataValue, 2);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.ApplicationType);

            md = (RegionalNodeGroup.Properties as MetaDataCollection).GetMetaData(metadataVariable.ApplicationType);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.ApplicationType, docbaseMetadataValue, 3);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.ApplicationNumber);

            md = (RegionalNodeGroup.Properties as MetaDataCollection)
                .GetMetaData(metadataVariable.ApplicationNumber);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.ApplicationNumber, docbaseMetadataValue, 4);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.ApplicationNumberCode);

            md = (RegionalNodeGroup.Properties as MetaDataCollection)
                .GetMetaData(metadataVariable.ApplicationNumberCode);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.ApplicationNumberCode, docbaseMetadataValue, 5);
            }

            docbaseMetadataValue = (inheritingSubmissionEnvelope.Properties as MetaDataCollection)
                .GetMetaDataValue(metadataVariable.ApplicationDescription);

            md = (RegionalNodeGroup.Properties as MetaDataCollection)
                .GetMetaData(metadataVariable.ApplicationDescription);
            if (!String.IsNullOrEmpty(docbaseMetadataValue))
            {
                // The order arguments run 7, 8 and then 1 to 6 in call order. They only matter
                // when SaveMetadata has to create the field.
                SaveMetadata(md, RegionalNodeGroup, metadataVariable.ApplicationDescription, docbaseMetadataValue, 6);
            }
        }

        public override void InheritICHMetadata(ISubmission[] inheritingSubmissions)
        {
            var vhelper = new VersionNumberHelper();
            // Each non-null submission is handled in array order, so when several are given, their
            // ICH metadata is cloned into this submission one after another.
            foreach (var selectedSubmission in inheritingSubmissions)
            {
                if (selectedSubmission != null)
                {
                    var ichVersion = string.Empty;
                    // When Compare returns a negative value for the submission's ICH version
                    // against this submission's ICH template version, the template's version is
                    // used to find the package. Otherwise the submission's own version is used.
                    if (vhelper.Compare(selectedSubmission.IchVersion, IchTemplate.Version) < 0)
                    {
                        ichVersion = IchTemplate.Version;
                    }
                    else
                    {
                        ichVersion = selectedSubmission.IchVersion;
                    }
                    var pack = TrsApplication.Value.FindIchMefPackage(ichVersion) as Common.ICH.Package.Interface.IClientMefPackage;
                    var specific_ich_nodegroup = string.Empty;
                    try
                    {
                        // A missing setting, an empty value or an exception while reading the
                        // region configuration all leave the node group type empty.
                        var setting = selectedSubmission.RegionConfiguration.AppSettings.Settings["SpecificICHNodeGroup"];
                        specific_ich_nodegroup = string.IsNullOrEmpty(setting?.Value) ? specific_ich_nodegroup : setting.Value.ToString();
                    }
                    catch (Exception e)
                    {
                        Log.Debug("Cannot get SpecificICHNodeGroup configuration: ", e);
                        specific_ich_nodegroup = string.Empty;
                    }
                    // A new creation object is made for each submission. TypeICH is set before
                    // CloneICHMetadata, which copies from the selected submission into this one.
                    var ichCreation = pack.EctdIchDtd.Creation();
                    ichCreation.TypeICH = specific_ich_nodegroup;
                    ichCreation.CloneICHMetadata(selectedSubmission, this);
                }
            }
        }

        /// <summary>
        /// An existing metadata is written to the database only when its value differs, so an
        /// unchanged value costs no update. A null md leads to a new metadata that is inserted and
        /// added to the node group's collection.
        /// </summary>
        public override void SaveMetadata(IMetaData md, INodeGroup ng, string dataName, string newValue, long order)
        {
            if (md != null)
            {
                if (!md.Value.Equals(newValue))
                {
                    md.Value = newValue;
                    md.UpdateDb();
                }
            }
            else
            {
                // order is used only on this path, as the sort position of the new metadata.
                var metaData = CreateMetaData();
                metaData.SetProperties(ng, dataName, newValue, order);
                metaData.InsertDb();
                // The new metadata is already saved even when Properties is not a
                // MetaDataCollection; in that case it is just not added to the in-memory list.
                var properties = ng.Properties as Common.Core.Logic.MetaDataCollection;
                if (properties != null)
                {
                    properties.Add(metaData);
                    ng.Properties = properties;
                }
            }
        }

        protected virtual INodeGroup GetEnvelopeNodeGroup(ISubmission submission)
        {
            // The envelope is the first child of the regional node group that has no parent
            // template node id, a template of type GetTemplateType and category METADATA. A null
            // submission or regional node group gives null.
            return submission?.RegionalNodeGroup?.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => string.IsNullOrEmpty(t.ParentTemplateNodeID) && t.Template.Type == GetTemplateType && t.Template.Category == "METADATA");
        }
        protected virtual void InheritSingleFieldMetadata(INodeGroup inheritedEnvelope, IEnumerable<INodeGroup> inheritingEnvelopes, IMetaData md, bool isCumulative = false)
        {
            if (md != null)
            {
                // The sort order is looked up by name from MetadataVariable, so a copied field
                // takes the region's order for that name.
                var order = MetadataVariable.Value.GetMetadataSortOrder(md.Name);
                // In cumulative mode the copy is only added in memory. Otherwise the target's
                // field of the same name is updated or inserted in the database through
                // SaveMetadata. A null md changes nothing.
                if (isCumulative)
                {
                    var newMd = md.CreateMetaData4Param(inheritedEnvelope, md.Name, md.Value, order);
                    (inheritedEnvelope.Properties as MetaDataCollection).Add(newMd);
                }
                else
                {
                    var inheritedMdToUpdate = (inheritedEnvelope.Properties as MetaDataCollection).GetMetaData(md.Name);
                    SaveMetadata(inheritedMdToUpdate, inheritedEnvelope, md.Name, md.Value, order);
                }
            }
        }

        /// <summary>
        /// The envelope metadata a new sequence takes over from the given submissions, in a node
        /// group that is not saved: each metadata with the value of the latest sequence that has
        /// it, and the new sequence number.
        /// </summary>
        public virtual INodeGroup GetCumulativeRegionalMetadata(string sequenceNumber, ISubmission[] submissions)
        {
            // Envelopes are ordered from the latest sequence down, and submissions without an
            // envelope are dropped.
            var envelopes = submissions.OrderByDescending(s => s.SequenceNumber).Select(GetEnvelopeNodeGroup).Where(e => e != null).ToList();
            var cumulative = CreateNodeGroup();
            // The template is taken from the latest envelope and stays null when there are no
            // envelopes.
            cumulative.Template = envelopes.FirstOrDefault()?.Template;
            cumulative.OwnerSubmission = this;
            var properties = cumulative.Properties as MetaDataCollection;

            foreach (var envelope in envelopes)
            {
                foreach (IMetaData md in envelope.Properties)
                {
                    // A name already present is skipped, so each field keeps the value from the
                    // latest sequence that has it. For example, if sequence 3 has Market A and
                    // sequence 1 has Market B and ProductCode P, the result has Market A and
                    // ProductCode P. The same check keeps only the first of two same-named fields
                    // within one envelope.
                    if (properties.GetMetaData(md.Name) == null)
                    {
                        InheritSingleFieldMetadata(cumulative, null, md, true);
                    }
                }
            }

            var sequenceName = MetadataVariable.Value.SequenceNumber;
            var sequenceMd = properties.GetMetaData(sequenceName);
            if (sequenceMd == null)
            {
                sequenceMd = CreateMetaData();
                sequenceMd.SetProperties(cumulative, sequenceName, sequenceNumber, MetadataVariable.Value.GetMetadataSortOrder(sequenceName));
                properties.Add(sequenceMd);
            }
            // The value is set even when the field was inherited, so the new sequence number
            // always replaces an earlier one.
            sequenceMd.Value = sequenceNumber;
            return cumulative;
        }

        #region properties
        /// <summary>
        /// The template type of the region's envelope node groups: that of the regional template.
        /// </summary>
        protected virtual string GetTemplateType => RegionalTemplate?.Type;
        public virtual string RegionalVersion { get; set; }
        public virtual string RegionName { get; set; }
        #endregion properties
    }
}
