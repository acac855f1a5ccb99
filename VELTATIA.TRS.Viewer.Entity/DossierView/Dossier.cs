/*
 * Defines the abstract, data-contract-serialized base for a dossier, whose derived values all
 * branch on Stage. An Archive dossier resolves through Repository, an InProgress dossier through
 * Connection, and any other stage gives empty text. ArchiveLocation, RepositoryOrConnectionName,
 * ArchiveType, DossierLink and IsEnableDownload each repeat that branch, so a new stage must be
 * handled in each of them. IsReference = true makes the serializer keep shared references as
 * references rather than copying them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.Viewer.Entity.Constant;
using System.Runtime.Serialization;

namespace VELTATIA.TRS.Viewer.Entity.DossierView
{
    [DataContract(IsReference = true)]
    public abstract class Dossier
    {
        /// <summary>
        /// A plain field with no DataMember, so it is not carried when the dossier is serialized.
        /// </summary>
        public WorkflowStatusEnum WorkflowStatus;
        /// <summary>
        /// Both backing fields start empty rather than null; Region's getter turns an empty value
        /// into "--".
        /// </summary>
        private string _name = string.Empty;
        private string _region = string.Empty;
        [DataMember]
        public long DossierKey { get; set; }        
        [DataMember]
        public ArchiveRepository Repository { get; set; }        
        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Virtual and defaulting to Name. DisplayNameBinding wraps it, so a binding target still
        /// picks up a derived override.
        /// </summary>
        public virtual string DisplayName
        {
            get { return Name; }
        
        }

        /// <summary>
        /// The empty private setter lets the serializer accept this member while discarding any
        /// incoming value, and the getter recomputes it. An Archive dossier with a null Repository
        /// gives empty text, not null.
        /// </summary>
        [DataMember]
        public virtual string RepositoryOrConnectionName
        {
            private set { }
            get 
            {
                if (Stage == DossierStage.Archive&& Repository!=null)
                    return Repository.ArchiveName;
                else if (Stage == DossierStage.InProgress && Connection!=null)
                    return Connection.Name;
                else
                {
                    return string.Empty;
                }


                
            }
        }


        public string DisplayNameBinding
        {
            get { return DisplayName; }
        }

        [DataMember]
        public string DossierType { get; set; }

        /// <summary>
        /// Gets or sets the relative path.
        /// </summary>
        /// <value>The relative path.</value>
       
        [DataMember]
        public string RelativePath { get; set; }

        /// <summary>
        /// Virtual, defaulting to ObjectType.Dossier; it is not a DataMember, so derived overrides
        /// are not serialized.
        /// </summary>
        public virtual ObjectType Type
        {
            get { return ObjectType.Dossier; }
        }
     
        /// <summary>
        /// Gets the archive path.
        /// </summary>
        /// <value>The archive path.</value>
        public string ArchiveLocation
        {
            get

            {
                
                // An Archive dossier with no Repository returns RelativePath alone, which may be
                // null. With a Repository, PathCombine joins ArchivePath and RelativePath. An
                // InProgress dossier returns the connection name, which is empty when Connection
                // is null.
                if (Stage==DossierStage.Archive)
                {
                    return Repository == null ? RelativePath : 
                        PathCombine(Repository.ArchivePath, RelativePath);
                }
                else                    
                    if (Stage==DossierStage.InProgress)
                    {
                        return ConnectionName;
                    }
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// An empty or null root gives empty text even if relativePath is set. A separator doubled
        /// at the join is dropped: root "/data/" with "/a" becomes "a", and Path.Combine then gives
        /// "/data/a". An empty relativePath falls through to Path.Combine, which returns the root.
        /// </summary>
        private string PathCombine(string archivePath, string relativePath)
        {
            if (string.IsNullOrEmpty(archivePath))
                return string.Empty;
            if ((archivePath.EndsWith("\\") && relativePath.StartsWith("\\")) || (archivePath.EndsWith("/") && relativePath.StartsWith("/")))
                relativePath = relativePath.Remove(0, 1);
            // A Windows-form root ("\\vol") is joined with '\' as on Windows, also off Windows,
            // where Path.Combine would join it with '/'.
            if ((archivePath.IndexOf('\\') != -1) && (relativePath.Length != 0))
                return archivePath.TrimEnd('\\', '/') + "\\" + relativePath;
            return System.IO.Path.Combine(archivePath, relativePath);
        }

        /// <summary>
        /// Gets the type of the repository.
        /// </summary>
        /// <value>The type of the repository.</value>
        public virtual string ArchiveType
        {
            // InProgress returns the stage's enum name instead of a repository type, so callers
            // can't match it against the Constant.ArchiveType strings.
            get
            {
                if (Stage==DossierStage.Archive)
                {
                   return Repository != null ? Repository.ArchiveType : string.Empty;
                }
                else
                    if (Stage==DossierStage.InProgress)
                    {
                        return DossierStage.InProgress.ToString();
                    }
                else
                {
                    return string.Empty;
                }
                
            }
        }

        [DataMember]
        public string Region
        {
            // Never returns null. An unset region is serialized as "--" and, once deserialized,
            // comes back stored as "--".
            get {
                return string.IsNullOrEmpty(_region) ? "--" : _region;
            }
            set { _region = value; }
        }

        [DataMember]
        public DateTime ModifiedDate { get; set; }

        [DataMember]
        public virtual int SequenceCount { get; set; }        
        
        /// <summary>
        /// The base class always reads "--" and ignores writes, so only a derived override makes
        /// this meaningful.
        /// </summary>
        [DataMember]
        public virtual string Subtype
        {
            get { return "--"; }
            set { }
        }

        
        /// <summary>
        /// Not a DataMember, like EncryptedUrl and MetaDataInfoBySequences, so these values stay
        /// local to the process.
        /// </summary>
        public string SequenceKeys { get; set; } = string.Empty;

        /// <summary>
        /// Get or set the flag to mark the dossier is favorited which inherits from dossier entity
        /// </summary>
        [DataMember]
        public bool IsFavorite { get; set; }

        /// <summary>
        /// Gets or sets the product.
        /// </summary>
        /// <value>The product.</value>
        [DataMember]
        public string Product { get; set; }


        /// <summary>
        /// Get the dossier stage
        /// </summary>
        [DataMember]
        public DossierStage Stage { get; set; }


        
        /// <summary>
        /// Archive key 42 gives "DossierKey_42". An InProgress dossier named Foo on connection 3
        /// gives "Name_Foo,ConnectionKey_3", or ConnectionKey_-1 with no connection.
        /// DossierLinkHelp parses these exact shapes, so change both together.
        /// </summary>
        public virtual string DossierLink
        {
             get
             {
                 try
                 {
                     if (Stage == DossierStage.Archive)
                     {
                         return string.Format("DossierKey_{0}", DossierKey);
                     }
                     if (Stage==DossierStage.InProgress)
                     {
                         return string.Format("Name_{0},ConnectionKey_{1}",Name,ConnectionKey);
                     }
                 }
                 catch (Exception ex)
                 {
                     string error = ex.Message;
                 }
                 return string.Empty;             
             }
        
        }

        /// <summary>
        /// Gets or sets the connection.
        /// </summary>
        /// <value>
        /// The connection.
        /// </value>
        [DataMember]
        public EctdConnection Connection { get; set; }

        /// <summary>
        /// Returns -1 as the no-connection value, which also flows into DossierLink.
        /// </summary>
        public int ConnectionKey
        {
            get
            {
                if (Connection == null)
                {
                    return -1;
                }
                else
                {
                    return Connection.Key;
                }
            }
        }

        public string ConnectionName
        {
            get
            {
                if (Connection == null)
                {
                    return string.Empty;
                }
                else
                    return Connection.Name;
            }
        }

        /// <summary>
        /// Only an exact, case-sensitive "eCTD" selects the eCTD outline page; "eCTD4", "ECTD" and
        /// every other value get the non-eCTD page. DossierType must be set before this is read,
        /// since Equals is called on it.
        /// </summary>
        public string Url
        {
            get
            {
                if (this.DossierType.Equals("eCTD"))
                {
                    return "OutLine.aspx?";

                }
                else//For Non-eCTD and TMF dossier
                {
                    return "NoneCTDOutLine.aspx?";
                }
            }
        }

        [DataMember]
        public bool IsFirstDoc { get; set; }

        [DataMember]
        public bool HasCorrespondence { get; set; }

        [DataMember]
        public bool IsManualClassify { get; set; }

        
        [DataMember]
        public DateTime? LastOpenedDate { get; set; }

        [DataMember]
        public DateTime? LastCachingDate { get; set; }

        [DataMember]
        public bool ValidationStatus { get; set; }

        /// <summary>
        /// True only for an Archive dossier whose repository type is the file-system or AmazonS3
        /// constant; every other stage gives false.
        /// </summary>
        [DataMember]
        public bool IsEnableDownload
        {
           private set { }
           get
           {
               if (Stage == DossierStage.Archive)
               {
                   // The namespace-qualified Constant.ArchiveType is needed because this class's
                   // own ArchiveType property hides the bare class name.
                   if (Repository != null && (Repository.ArchiveType == Constant.ArchiveType.FileSystem || Repository.ArchiveType == Constant.ArchiveType.AmazonS3))
                       return true;
                   else
                       return false;
               }
               else//Because current version did not support downloading dossier in Inprogress folder
                   return false;
           }
        }

        [DataMember]
        public IchMetadata IchMetadata { get; set; }

        /// <summary>
        /// Starts as an empty list, so items can be added without a null check.
        /// </summary>
        public List<MetaDataInfoBySequence> MetaDataInfoBySequences { get; set; } = new List<MetaDataInfoBySequence>();

        [DataMember]
        public bool IsLoadedIchData { get; set; }
         
        public string EncryptedUrl { get; set; }

        #region Dossier history table

        [DataMember]
        public DateTime? UpdatedDate { get; set; }

        [DataMember]
        public string ValidatedBy { get; set; }

        [DataMember]
        public DateTime? ValidatedDate { get; set; }

        [DataMember]
        public bool Inactive { get; set; }
        #endregion
    }
}
