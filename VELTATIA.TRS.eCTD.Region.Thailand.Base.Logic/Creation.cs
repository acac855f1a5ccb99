using log4net;
using System;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using System.Reflection;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using Unity;
using VELTATIA.TRS.Common.Configuration.Logic;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    /// <summary>
    ///  The base concrete for create submission.
    /// </summary>
    public class Creation : Core.Base.Logic.Creation
    {
        #region Constants
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion

        #region IOC Injections

        [Dependency]
        public Func<IMetaData> CreateMetadata { get; set; }

        [Dependency]
        public Func<IMetadataVariable> GetMetadataVariable { get; set; }

        #endregion

        /// <summary>
        /// Create and save the Submission to the repository
        /// </summary>
        public override ISubmission CreateSubmission(ICreateSubmissionInfo createSubmissionInfo)
        {
            //Create Submission. Some properties will be reset in Submission class.
            ISubmission submission = SubmissionInstance(createSubmissionInfo);
            submission.ApplicationKey = createSubmissionInfo.Application?.ID ?? 0;
            submission.Application = createSubmissionInfo.Application as IEctdApplication;
            submission.IchVersion = createSubmissionInfo.ICHTemplate.Version;
            submission.RegionVersion = createSubmissionInfo.RegionalTemplate.Version;
            //Save Submission to repository
            try
            {
                // Create must come first: the sequence number and inherited metadata attach to the
                // created submission's node groups.
                submission.Create();

                //Append sequence number metadata to envelop node group
                AddSequenceNumberMetadata(submission);

                //Inherit ICH metadata
                if (createSubmissionInfo.EnableToInheritIch)
                {
                    // ICH metadata is inherited only on request. Regional and first-document
                    // metadata are always inherited.
                    submission.InheritICHMetadata(createSubmissionInfo.InheritingSubmissions);
                }

                //Inherit regional metadata
                submission.InheritRegionalMetadata(createSubmissionInfo.InheritingSubmissions);

                // During the inherit of the first document we stamp the first document folder. For neat and clean architecture
                // All inherit business functions should be gathered together in one procedure
                submission.InheritFirstDocMetadata(createSubmissionInfo.InheritingSubmissions);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw;
            }

            return submission;
        }

        /// <summary>
        /// Gets the envelope node group
        /// </summary>
        /// <param name="submission"></param>
        /// <returns></returns>
        protected virtual INodeGroup GetEnvelopeNodeGroup(ISubmission submission)
        {
            // The envelope is the top-level METADATA group for region "TH" in the submission's
            // regional template version. Returns null if there is none.
            if (submission == null) throw new ArgumentNullException(nameof(submission));
            if (submission.RegionalNodeGroup != null)
            {
                foreach (INodeGroup ng in submission.RegionalNodeGroup.NodeGroups)
                {
                    if (ng.Template.Type == "TH"
                        && ng.Template.Version == submission.RegionalTemplate.Version
                        && ng.Template.Category == "METADATA"
                        && String.IsNullOrEmpty(ng.Template.ParentTemplateNodeID))
                    {
                        return ng;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// This function used for adding sequence number to the submission
        /// </summary>
        /// <param name="submission"></param>
        protected virtual void AddSequenceNumberMetadata(ISubmission submission)
        {
            if (submission == null) throw new ArgumentNullException(nameof(submission));

            try
            {
                // Get metadata envelope node group of the current submission
                var envelopeNodeGroup = GetEnvelopeNodeGroup(submission);
                // Get the next sort order
                var metadataLogic = GetMetadataVariable();
                long sortOrder = metadataLogic.GetMetadataSortOrder(metadataLogic.SequenceNumber);

                // Create new metadata and save to repository
                var sequenceNumber = submission.SequenceNumber.ToString("0000");
                // Passing null for the existing metadata makes this a create. If no envelope group
                // was found, the resulting failure is only logged.
                submission.SaveMetadata(null, envelopeNodeGroup, metadataLogic.SequenceNumber, sequenceNumber, sortOrder);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot create Sequence number metadata", ex);
            }
        }
    }
}
