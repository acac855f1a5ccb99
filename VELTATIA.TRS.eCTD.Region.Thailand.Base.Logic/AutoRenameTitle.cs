/*
 * Supplies placeholder tokens and lookups that read sequence metadata from a submission's Thai
 * envelope, the regional child node group whose template is named "th-thenv". Each getter finds
 * that group and reads one value, keyed by a name from a shared MetadataVariable instance. It
 * returns an empty string when the group or its MetaDataCollection is absent.
 * GetSequenceTypeDescription builds on GetSequenceType. It resolves the type to descriptive text
 * through lazily created metadata logic, using the sequence type version stored in the envelope
 * when one is present.
 */
using log4net;
using System;
using System.Linq;
using VELTATIA.TRS.Common.Configuration.Logic;
using VELTATIA.TRS.WCF.DB.Objects;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using System.Reflection;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    /// Provide common functions for Rename PlaceHolder of Thailand Region
    /// </summary>
    public class AutoRenameTitle
    {
        #region Constants
        /// <summary>
        /// Logger for the declaring type, written to only when a sequence type has no description.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
        
        /// <summary>
        /// Cache for the metadata logic instance, filled on first read of MetaDataLogic.
        /// </summary>
        private IMetaData _metadata = null;

        /// <summary>
        /// Factory injected by Unity; while it is not set, MetaDataLogic returns null.
        /// </summary>
        [Dependency]
        public Func<IMetaData> MetaDataInstance { get; set; }
        /// <summary>
        /// Creates the metadata logic once through the factory and reuses that instance on later
        /// reads.
        /// </summary>
        protected IMetaData MetaDataLogic
        {
            get
            {
                if (_metadata == null && MetaDataInstance != null)
                {
                    _metadata = MetaDataInstance();
                }
                return _metadata;
            }
        }
        

        /// <summary>
        /// Tokens exposed for rename patterns, each a fixed literal wrapped in dollar signs.
        /// </summary>
        public string SequenceNumber => "$seq-num$";

        public string SequenceDescription => "$seq-description$";

        public string SequenceTypeDescription => "$seq-type description$";

        public string DescriptionOfAnnex => "$description of Annex$";

        public string DescriptionOfLabelling => "$Description of Labelling$";

        public string Language => "$Language$";

        public string Description => "$Description$";

        public string Country => "$Country$";

        public string ProductInformationType => "$Product Information Type$";

        /// <summary>
        /// Supplies the metadata variable names used as keys for every envelope lookup here.
        /// </summary>
        protected readonly MetadataVariable _metadataVariable = new MetadataVariable();
        protected readonly TemplateNodeId _templateNodeId = new TemplateNodeId();

        [InjectionConstructor]
        public AutoRenameTitle()
        {

        }


        /// <summary>
        /// Get sequence number
        /// </summary>
        /// <param name="leaf">Leaf</param>
        /// <returns>Sequence number</returns>
        public string GetSequenceNumber(ILeafObject leaf)
        {
            // Takes the first regional child group whose template is named "th-thenv"; without
            // one, the result stays empty.
            var ng = leaf.Submission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => t.Template.Name == "th-thenv");
            string strSeqNum = string.Empty;
            if (ng != null)
            {
                var metadataGroup = ng.Properties as MetaDataCollection;
                if (metadataGroup != null)
                {
                    strSeqNum = metadataGroup.GetMetaDataValue(_metadataVariable.SequenceNumber);
                }
            }
            // A null stored value is turned into an empty string here, while the other getters
            // pass through whatever the collection returns.
            return strSeqNum == null ? string.Empty : strSeqNum;
        }

        

        /// <summary>
        /// Get sequence description.
        /// </summary>
        /// <param name="leaf">The leaf</param>
        /// <returns></returns>
        public string GetSequenceDescription(ILeafObject leaf)
        {
            var ng = leaf.Submission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => t.Template.Name == "th-thenv");
            string strSeqDescription = string.Empty;
            if (ng != null)
            {
                var metadataGroup = ng.Properties as MetaDataCollection;
                if (metadataGroup != null)
                {
                    strSeqDescription = ng == null ? String.Empty : metadataGroup.GetMetaDataValue(_metadataVariable.SequenceDescription);
                }
            }
            return strSeqDescription;
        }

        /// <summary>
        /// Get sequence description.
        /// </summary>
        /// <param name="submission">The submission</param>
        /// <returns></returns>
        public string GetSequenceDescription(ISubmission submission)
        {
            // Same lookup as the leaf overload, starting from the submission instead of the leaf's
            // submission.
            var ng = submission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => t.Template.Name == "th-thenv");
            string strSeqDescription = string.Empty;
            if (ng != null)
            {
                var metadataGroup = ng.Properties as MetaDataCollection;
                if (metadataGroup != null)
                {
                    strSeqDescription = ng == null ? String.Empty : metadataGroup.GetMetaDataValue(_metadataVariable.SequenceDescription);
                }
            }
            return strSeqDescription;
        }

        /// <summary>
        /// Get sequence type
        /// </summary>
        /// <param name="leaf">Leaf</param>
        /// <returns></returns>
        public string GetSequenceType(ILeafObject leaf)
        {
            var ng = leaf.Submission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => t.Template.Name == "th-thenv");
            string strSeq_type = string.Empty;
            if (ng != null)
            {
                var metadataGroup = ng.Properties as MetaDataCollection;
                if (metadataGroup != null)
                {
                    strSeq_type = ng == null ? string.Empty : metadataGroup.GetMetaDataValue(_metadataVariable.SequenceType);
                }
            }
            return strSeq_type;
        }

        /// <summary>
        /// Get sequence type
        /// </summary>
        /// <param name="submission">The submission</param>
        /// <returns>The sequence type</returns>
        public string GetSequenceType(ISubmission submission)
        {
            var ng = submission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => t.Template.Name == "th-thenv");
            string strSeq_type = string.Empty;
            if (ng != null)
            {
                var metadataGroup = ng.Properties as MetaDataCollection;
                if (metadataGroup != null)
                {
                    strSeq_type = ng == null ? string.Empty : metadataGroup.GetMetaDataValue(_metadataVariable.SequenceType);
                }
            }
            return strSeq_type;
        }

        /// <summary>
        /// The description of the submission's sequence type, in the version of the sequence type
        /// list the envelope names (the unversioned list without one); the sequence type itself
        /// when the metadata file does not describe it.
        /// </summary>
        /// <param name="submission">The submission</param>
        /// <returns>The sequence type description</returns>
        public string GetSequenceTypeDescription(ISubmission submission)
        {
            // An empty or missing sequence type is returned as is, before any metadata logic is
            // created.
            var sequenceType = GetSequenceType(submission);
            if (string.IsNullOrEmpty(sequenceType))
            {
                return sequenceType;
            }

            var template = submission.RegionalNodeGroup.Template;
            // The metadata file is chosen by the regional template's type and version.
            var metadataFile = MetaDataLogic.GetMetaDataFile(template.Type, template.Version);
            var envelope = submission.RegionalNodeGroup.NodeGroups.Cast<INodeGroup>().FirstOrDefault(t => t.Template.Name == "th-thenv");
            // Null-conditional access makes a missing envelope or collection yield a null version,
            // which selects the unversioned description list below.
            var version = (envelope?.Properties as MetaDataCollection)?.GetMetaDataValue(_metadataVariable.SequenceTypeVersion);
            var descriptions = string.IsNullOrEmpty(version)
                ? MetaDataLogic.GetDescriptiveMetaData(_metadataVariable.SequenceType, metadataFile)
                : MetaDataLogic.GetDescriptiveMetaData(_metadataVariable.SequenceType, metadataFile, version);
            // Matches the entry whose Name equals the stored type exactly; a null list also gives
            // no match.
            var description = descriptions?.Cast<DescriptiveObject>().FirstOrDefault(t => t.Name == sequenceType);
            if (description == null)
            {
                Log.Info($"No description of sequence type '{sequenceType}' in {metadataFile}");
            }
            // Returns the description's text, or the raw sequence type when no entry matched, e.g.
            // a type missing from the file comes back unchanged.
            return description?.ToString() ?? sequenceType;
        }
    }
}
