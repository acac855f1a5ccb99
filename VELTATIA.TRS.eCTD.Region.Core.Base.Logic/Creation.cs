/*
 * Abstract eCTD creation logic that builds applications and submissions through factories injected
 * by Unity. CreateSubmissionFromPublication creates a submission and initialises a
 * NewEctdFromPublicationLogic helper with it. It then opens each listed publication and copies its
 * mapping, regional metadata, ICH metadata and nodes into the submission. Failures during that
 * copy are logged rather than rethrown. AddSequenceNumberMetadata writes the submission's sequence
 * number into the regional envelope node group found by GetEnvelopeNodeGroup, whose match depends
 * on the RegionName a subclass supplies.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Framework.Logic;
using log4net;
using LogManager = log4net.LogManager;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
    public abstract class Creation : VELTATIA.TRS.Common.Region.Core.Base.Logic.Creation
    {
        /// <summary>
        /// Invoked once per AddSequenceNumberMetadata call to obtain the metadata-name helper used
        /// there.
        /// </summary>
        [Dependency]
        public Func<IMetadataVariable> GetMetadataVariable { get; set; }

        /// <summary>
        /// Takes the application name and then the description, in that order, as CreateApplication
        /// passes them.
        /// </summary>
        [Dependency]
        public Func<string, string, IEctdApplication> CreateEctdApplication { get; set; }

        [Dependency]
        public Func<NewEctdFromPublicationLogic> GetNewEctdFromPublicationLogic { get; set; }

        #region Constructor
        protected Creation()
        {
        }
        #endregion

        #region Public Accessors
        public bool IsEnabled { get; }

        public bool IsLicensed { get; }

        /// <summary>
        /// True only when both flags are true; &amp; on bools evaluates both sides.
        /// </summary>
        public bool IsAllowed => IsEnabled & IsLicensed;

        public VelvovoJobqueue Jobqueue { get; set; }

        #endregion

        #region Public Methods

        #region Create - Empty

        public override IApplication CreateApplication(ICreateApplicationInfo createApplicationInfo)
        {
            IEctdApplication application = CreateEctdApplication(createApplicationInfo.Name, createApplicationInfo.Description);
            // The factory only builds the object; Create() is called on it before it is returned.
            application.Create();

            return application;
        }

        public override ISubmission CreateSubmissionFromPublication(ICreateSubmissionInfo createSubmissionInfo, ArrayList publicationInfo)
        {
            ISubmission submission = CreateSubmission( createSubmissionInfo );

            NewEctdFromPublicationLogic newLogic=GetNewEctdFromPublicationLogic();
            // The submission must exist first because the helper is initialised with it together
            // with the copy-links flag and rendition type.
            newLogic.Initialize(submission, createSubmissionInfo.CopyExistingVirtualLinks, createSubmissionInfo.RenditionType);

            try
            {
                // Each ArrayList element is unboxed to long, so an element of another type throws
                // InvalidCastException, which the catch below logs, and the remaining publications
                // are skipped.
                foreach (long publicationID in publicationInfo)
                {
                    IPublication pub = PublicationInstance().Open(publicationID, null);

                    // Publications that Open returns as null are skipped silently.
                    if (pub != null)
                    {
                        // Mapping, regional and ICH metadata are copied before nodes; note the ICH
                        // call takes the publication first.
                        newLogic.UpdateSubPubMapping(submission, pub);
                        newLogic.UpdateRegionalMetadataFromPublication(submission, pub);
                        newLogic.UpdateICHMetadataFromPublication(pub, submission);

                        // The timer is disposed at the end of the using block, so it logs only the
                        // duration of the node update.
                        using (LogTimerFactory.DMSTimer(Log, "UpdateNodeFromPublication"))
                        {
                            newLogic.UpdateNodeFromPublication(pub);
                        }
                    }

                }

                // Missing is read once after all publications, so at most one information message
                // is added however many publications lacked data.
                if (newLogic.Missing)
                {
                    // Create a message
                    var messageData = new { Module = "Ectd", Category = "Information", Key = "Information.Missing.Data", Parameters = new string[0] };
                    submission.Messages.Add(messageData);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            return submission;
        }

        /// <summary>
        /// Searches only the direct children of RegionalNodeGroup, returning the first whose
        /// template type equals RegionName, version equals the submission's regional template
        /// version, category is "METADATA" and parent template node ID is null or empty; returns
        /// null if none match or RegionalNodeGroup is null.
        /// </summary>
        protected virtual INodeGroup GetEnvelopeNodeGroup(ISubmission submission)
        {
            if (submission == null)
                throw new ArgumentNullException(nameof(submission));

            if (submission.RegionalNodeGroup != null)
            {
                foreach (INodeGroup n in submission.RegionalNodeGroup.NodeGroups)
                {
                    if (n.Template.Type == RegionName &&
                            n.Template.Version == submission.RegionalTemplate.Version &&
                            n.Template.Category == "METADATA" &&
                            String.IsNullOrEmpty(n.Template.ParentTemplateNodeID))
                    {
                        return n;
                    }
                }
            }

            return null;
        }
        #endregion

        /// <summary>
        /// Subclasses override this to name their region; without an override it is null and the
        /// envelope lookup compares template types against null.
        /// </summary>
        protected virtual string RegionName { get; }

        /// <summary>
        /// The node group may be null when no envelope group matches; it is passed to SaveMetadata
        /// as is. Any exception is logged, not rethrown.
        /// </summary>
        protected virtual void AddSequenceNumberMetadata(ISubmission submission)
        {
            if (submission == null)
                throw new ArgumentNullException(nameof(submission));

            try
            {
                INodeGroup nodeGroup = GetEnvelopeNodeGroup(submission);
                IMetadataVariable metaDataName = GetMetadataVariable();

                long nodeGroupIndex =
                     metaDataName.GetMetadataSortOrder(metaDataName.SequenceNumber);

                // Pads to at least four digits: 7 becomes "0007", while 12345 stays "12345".
                string value = submission.SequenceNumber.ToString("0000");

                submission.SaveMetadata(null, nodeGroup, metaDataName.SequenceNumber, value, nodeGroupIndex);
            }
            catch (Exception ex)
            {
                Log.Error("Cannot create Sequence number metadata", ex);
            }
        }

        #endregion

        #region Private Methods
        private string GetRandomUuid()
        {
            // Default GUID format: 32 hex digits in 8-4-4-4-12 groups separated by hyphens.
            return Guid.NewGuid().ToString();
        }
        #endregion
        /// <summary>
        /// The logger is named after the declaring type, Creation.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public virtual void Dispose()
        {
            
        }
    }
}
