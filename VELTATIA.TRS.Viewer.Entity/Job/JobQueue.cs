using VELTATIA.TRS.Viewer.Entity.DossierView;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VELTATIA.TRS.Viewer.Entity.Job
{
    /// <summary>
    /// DossierItem
    /// </summary>
    public class DossierItem
    {
        /// <summary>
        /// Construct
        /// </summary>
        public DossierItem()
        {
            // Submissions starts empty, never null.
            this.Submissions = new List<SubmissionItem>();
        }
        /// <summary>
        /// Id
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Submission List
        /// </summary>
        public List<SubmissionItem> Submissions { get; set; }

        /// <summary>
        /// Region
        /// </summary>
        public string Region { get; set; }

        /// <summary>
        /// DossierType
        /// </summary>
        public string DossierType { get; set; }

        /// <summary>
        /// HasCorrespondence
        /// </summary>
        public bool HasCorrespondence { get; set; }

        /// <summary>
        /// ArchiveLocation
        /// </summary>
        public string ArchiveLocation { get; set; }

        /// <summary>
        /// Repository
        /// </summary>
        public ArchiveRepository Repository { get; set; }

        /// <summary>
        /// RelativePath
        /// </summary>
        public string RelativePath { get; set; }
    }

    /// <summary>
    /// Job Queue Item
    /// </summary>
    public class JobQueueItem
    {
        /// <summary>
        /// Job type
        /// </summary>
        public JobDiscoverType JobDiscoverType { get; set; }

        /// <summary>
        /// Archive repository
        /// </summary>
        public ArchiveRepository ArchiveRepository { get; set; }

        /// <summary>
        /// File name or directory for discovery
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Maximum tried time
        /// </summary>
        public int MaxTriedFail { get; set; }

        /// <summary>
        /// Current triend time
        /// </summary>
        public int Count { get; set; }
    }

    /// <summary>
    /// Submission Error.
    /// </summary>
    public class SubmissionError
    {
        /// <summary>
        /// Submission application name
        /// </summary>
        public string AppName { get; set; }

        /// <summary>
        /// Submission index object unique id
        /// </summary>
        public string IndexId { get; set; }
    }

    /// <summary>
    /// Submission Item.
    /// </summary>
    public class SubmissionItem
    {
        /// <summary>
        /// Relative path of submission index xml.
        /// </summary>
        public string IndexObjectId { get; set; }

        /// <summary>
        /// Last Modified Date.
        /// </summary>
        public DateTime LastModifiedDate { get; set; }

        /// <summary>
        /// Absolute path of index xml.
        /// </summary>
        public string IndexFilePath { get; set; }

        /// <summary>
        /// Sequence Number.
        /// </summary>
        public string SequenceNumber { get; set; }
    }

    /// <summary>
    /// Caching Service Object Type.
    /// </summary>
    public class CachingServiceObjectType
    {
        /// <summary>
        /// Repository.
        /// </summary>
        public const string REPOSITORY = "Repository";

        /// <summary>
        /// eCTD Connection.
        /// </summary>
        public const string ECTD_CONNECTION = "eCTD Connection";
        
        /// <summary>
        /// Dossier.
        /// </summary>
        public const string DOSSIER = "Dossier";

        /// <summary>
        /// Submission.
        /// </summary>
        public const string SUBMISSION = "Submission";

        /// <summary>
        /// Metadata.
        /// </summary>
        public const string METADATA = "Metadata";
    }

    /// <summary>
    /// Caching Service Operation Type.
    /// </summary>
    public class CachingServiceOperationType
    {
        /// <summary>
        /// Create.
        /// </summary>
        public const string CREATE = "Create";

        /// <summary>
        /// Modify.
        /// </summary>
        public const string MODIFY = "Modify";

        /// <summary>
        /// Delete.
        /// </summary>
        public const string DELETE = "Delete";

        /// <summary>
        /// Update.
        /// </summary>
        public const string UPDATE = "Update";

        /// <summary>
        /// Retrieve.
        /// </summary>
        public const string RETRIEVE = "Retrieve";

        /// <summary>
        /// Caching from VELTATIA Archive. 
        /// </summary>
        public const string CACHE = "Cache";

        /// <summary>
        /// Update Correspondence. 
        /// </summary>
        public const string UPDATE_CORRESPONDENCE = "UpdateCorrespondence";
    }
}
