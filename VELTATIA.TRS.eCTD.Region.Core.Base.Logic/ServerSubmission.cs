/*
 * Copies envelope metadata into a server-side submission from earlier sequences.
 * InheritFirstDocMetadata picks the inheriting submission with the highest sequence number and
 * reads eight fields from its regional node group. It writes each non-empty value into this
 * submission's regional node group through SaveMetadata, which comes from the base class. The
 * constructors only pass through to the base, except the obsolete one, which also keeps the
 * application and its settings.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Logic;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using System;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Logic
{
	/// <summary>
	/// Server-side submission that adds regional metadata inheritance.
	/// </summary>
	public class ServerSubmission : Common.Region.Core.Base.Logic.ServerSubmission
    {
        #region Instance dependency properties

        [Dependency]
        public Func<INodeGroup, IAdminNodeGroup> CreateAdminNodeGroup { get; set; }

        #endregion

        #region Fields

        /// <summary>
        /// Configuration settings of the application.
        /// </summary>
        protected readonly ConfigurationSettings _settings = null;

        /// <summary>
        /// IApplication
        /// </summary>
        private readonly ApplicationBase _application = null;

        protected Common.Region.Core.Base.Logic.ServerSubmission _submission = null;

        #endregion

        #region Constructors

        public ServerSubmission(ICreateSubmissionInfo createSubmissionInfo) : base(createSubmissionInfo) { }

        public ServerSubmission() : base() { }

        /// <summary>
        /// Kept for older callers. A null application throws instead of leaving _settings unset.
        /// </summary>
        [Obsolete]
        protected ServerSubmission(ApplicationBase application) : this()
        {
            // The parameterless constructor runs first and the argument is checked afterwards, so
            // the base is already built when this throws.
            if (application == null)
                throw new NullReferenceException("Application is null");

            _application = application;
            // _settings is null when the application's Settings is not a ConfigurationSettings,
            // because of the as cast.
            _settings = _application.Settings as ConfigurationSettings;
        }

        #endregion

        #region Api

        /// <summary>
        /// Uses the inheriting submission with the highest SequenceNumber as the source. An empty
        /// array makes the method return early.
        /// </summary>
        public override void InheritFirstDocMetadata(ISubmission[] inheritingSubmissions)
        {
            // Sorting in descending order and taking the first item gives the latest sequence: for
            // sequences 1, 4 and 2 the source is 4. The as cast also gives null when that
            // submission is not a Submission, and that ends the method the same way an empty array
            // does.
            Submission latestParent =
                inheritingSubmissions.OrderByDescending(s => s.SequenceNumber).FirstOrDefault() as Submission;
            if (latestParent == null)
                return;

            // The source's regional node group is assumed to be a NodeGroup and not null.
            NodeGroup parentRegNode = latestParent.RegionalNodeGroup as NodeGroup;
            // Despite its name, this local is this submission's regional node group, the target of
            // every write below.
            var submission = RegionalNodeGroup;

            // Each block reads one field from the source and looks up the same field on this
            // submission. The last argument to SaveMetadata is the field's order, from 1 to 8.
            var fms = new FdrdMetadataVariable();
            // Application Identifier
            string parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.Docbase);
            // md is null when the target has no field of this name yet, and that null is passed on
            // to SaveMetadata.
            var md = (submission.Properties as MetaDataCollection).GetMetaData(fms.Docbase);
            // An empty or missing source value leaves the target field as it is, so this method
            // never clears a value.
            if (!string.IsNullOrEmpty(parentAppId))
            {
                // 7 is this field's order argument. The eight blocks run with orders 7, 8, 1, 2,
                // 3, 4, 5, 6, so the call sequence does not follow the order values.
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.Docbase, parentAppId, 7);
            }

            //Product Code 
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.ProductCode);
            // The variable parentAppId is reused for each field, and here it holds the source's
            // product code value.
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.ProductCode);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.ProductCode, parentAppId, 8);
            }

            //market
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.Market);
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.Market);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                // Market carries order 1 even though it is the third field read.
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.Market, parentAppId, 1);
            }

            //health authority
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.HealthAuthority);
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.HealthAuthority);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.HealthAuthority, parentAppId, 2);
            }

            // Application Type
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.ApplicationType);
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.ApplicationType);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.ApplicationType, parentAppId, 3);
            }

            // Application Number
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.ApplicationNumber);
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.ApplicationNumber);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.ApplicationNumber, parentAppId, 4);
            }

            // Application Number Code
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.ApplicationNumberCode);
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.ApplicationNumberCode);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.ApplicationNumberCode, parentAppId, 5);
            }

            // Application Description
            parentAppId = (parentRegNode.Properties as MetaDataCollection).GetMetaDataValue(fms.ApplicationDescription);
            md = (submission.Properties as MetaDataCollection).GetMetaData(fms.ApplicationDescription);
            if (!string.IsNullOrEmpty(parentAppId))
            {
                // Application Description is the last field copied. A field outside these eight
                // blocks is not inherited.
                SaveMetadata(md, submission as Common.Region.Core.Base.Logic.NodeGroup, fms.ApplicationDescription, parentAppId, 6);
            }
        }

        #endregion
    }
}
