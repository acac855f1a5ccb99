/*
 * Builds a new Thailand submission from creation info. It links the submission to its application
 * and to its ICH and regional template versions, runs Create, and writes the sequence number as
 * envelope metadata. The envelope is the first child of the regional node group whose template is
 * type TH in the METADATA category, has the regional template's version and has no parent template
 * node. Failures in Create or in the additions step are logged and rethrown. A failure while
 * writing the sequence number is only logged, so the submission is still returned.
 */
using System;

using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Region.Core.Base.Interface;
using VELTATIA.TRS.eCTD.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using log4net;
using log4net.Core;

namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
    public class ServerCreate : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.ServerCreate
    {
        readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IMetadataVariable> GetMetadataVariable { get; set; }
        public override ISubmission CreateSubmission(
            VELTATIA.TRS.Common.Region.Core.Base.Interface.ICreateSubmissionInfo createSubmissionInfo)
        {
            ISubmission submission = SubmissionInstance.Invoke(createSubmissionInfo);
            // Falls back to 0 when the application is null. A non-null application that does not
            // implement IIdObject makes this cast throw.
            submission.ApplicationKey = ((IIdObject)createSubmissionInfo.Application)?.ID ?? 0;
            submission.Application = createSubmissionInfo.Application as IEctdApplication;

            // ICHTemplate and RegionalTemplate must be non-null. These lines run before the try
            // block, so an error here propagates without being logged.
            submission.IchVersion = createSubmissionInfo.ICHTemplate.Version;
            submission.RegionVersion = createSubmissionInfo.RegionalTemplate.Version;
            // Any failure from here on is logged and rethrown, so the caller never gets back a
            // submission whose Create or metadata steps failed.
            try
            {
                submission.Create();
                // Depends on Create having run first, because the envelope node group is looked up
                // under the submission's RegionalNodeGroup.
                AddSequenceNumberMetadata(submission);

                // True only when ServerSubmission can be assigned to the runtime type, that is,
                // when the submission's type is ServerSubmission or one of its base types.
                if (submission.GetType().IsAssignableFrom(typeof(ServerSubmission)))
                {
                    ServerSubmission serverSubmission = submission as ServerSubmission;
                    
                    serverSubmission.CreateSubmissionAdditions(createSubmissionInfo.InheritingSubmissions);
                }
            }
            catch (System.Exception ex)
            {
                Log.Error(ex);
                throw;
            }

            return submission;
        }

        protected virtual void AddSequenceNumberMetadata(ISubmission submission)
        {
            if (submission == null) throw new ArgumentNullException(nameof(submission));

            try
            {
                INodeGroup envelopeNodeGroup = GetEnvelopeNodeGroup(submission);
                IMetadataVariable metadataVariable = GetMetadataVariable();
                // The sequence number variable's configured sort order places this entry among the
                // other envelope metadata.
                long metadataSortOrder = metadataVariable.GetMetadataSortOrder(metadataVariable.SequenceNumber);

                // Pads to at least four digits. For example, sequence 7 is saved as "0007", while
                // 12345 stays "12345".
                string value = submission.SequenceNumber.ToString("0000");
                // The first argument is passed as null, and the value is stored on the envelope
                // node group found above.
                submission.SaveMetadata(null, envelopeNodeGroup, metadataVariable.SequenceNumber, value,
                    metadataSortOrder);
            }
            catch (System.Exception ex)
            {
                // Errors are swallowed after logging, so CreateSubmission still returns the
                // submission without this metadata.
                Log.Error("Cannot create Sequence number metadata", ex);
            }
        }

        /// <summary>
        /// Scans the direct children of RegionalNodeGroup and returns the first child that passes
        /// all four template tests. It returns null when RegionalNodeGroup is null or no child
        /// matches. The version is compared against the submission's RegionalTemplate.
        /// </summary>
        protected virtual INodeGroup GetEnvelopeNodeGroup(ISubmission submission)
        {
            if (submission == null) throw new ArgumentNullException(nameof(submission));

            if (submission.RegionalNodeGroup != null)
            {
                foreach (INodeGroup child in submission.RegionalNodeGroup.NodeGroups)
                {
                    if (child.Template.Type == "TH" && child.Template.Version == submission.RegionalTemplate.Version &&
                        child.Template.Category == "METADATA" && string.IsNullOrEmpty(child.Template.ParentTemplateNodeID))
                    {
                        return child;
                    }
                }
            }

            return null;
        }

        public override void Dispose()
        {

        }
    }


}
