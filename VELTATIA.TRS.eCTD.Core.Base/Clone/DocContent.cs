/*
 * Checks a clone source leaf that points at another leaf, and keeps the source leaf's reference
 * details. DocContent reads its name, file tag and site ID from the wrapped leaf and takes its
 * logger from the Elneren's configuration settings. Validate follows the reference from the source
 * leaf to the target leaf's ID and then to an object in the given submission. It logs a warning
 * and returns false at the first step that fails. DocContentInfo is an immutable holder for a
 * reference node key, a title, a file tag and a site ID.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Clone;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using ILogger = VELTATIA.TRS.eCTD.Core.Interface.ILogger;
using ISubmission = VELTATIA.TRS.eCTD.Core.Interface.Clone.ISubmission;

namespace VELTATIA.TRS.eCTD.Core.Base.Clone
{
    public class DocContent
    {
        private readonly IElneren _elneren = null;

        /// <summary>
        /// Reads the logger in the constructor, so a null elneren throws here and not later during
        /// validation.
        /// </summary>
        public DocContent(VELTATIA.TRS.eCTD.Core.Base.Clone.Elneren elneren, ILeafObject leaf)
        {
            _elneren = elneren;
            _leaf = leaf;
            // The elneren must be non-null, because its settings supply the logger.
            _logger = _elneren.ConfigurationSettings.Logger;
        }
        protected ILeafObject _leaf = null;

        public virtual string ReferenceLeafId
        {
            get
            {
                // Returns null when the leaf has no reference leaf, instead of throwing.
                ILeafObject refLeaf = _leaf.ReferenceLeaf;
                if (refLeaf == null) return null;
                return refLeaf.LeafID;
            }
        }

        public virtual string Title
        {
            get
            {
                return _leaf.Name;
            }
        }

        public virtual string FileTag
        {
            get
            {
                return _leaf.FileTag;
            }
        }

        public virtual string SiteId
        {
            get
            {
                return _leaf.SiteId;
            }
        }
        protected IEventLog _logger = null;

        /// <summary>
        /// Validates source leaf document content to make sure the information is complete enough for cloning.
        /// </summary>
        public virtual bool Validate(ISubmission submission)
        {
            ILeafObject scrLeaf = _leaf;
            long refNodeKey = scrLeaf.ReferenceLeafNodeKey;
            // A node key of zero means the leaf has no reference recorded at all, which is
            // different from a key that no longer resolves to a leaf.
            if (refNodeKey == 0)
            {
                _logger.CloneWarning(scrLeaf, "Warning.Clone.Leaf.Reference.1", scrLeaf.ID);
                return false;
            }

            ILeafObject refLeaf = scrLeaf.ReferenceLeaf;
            if (refLeaf == null)
            {
                _logger.CloneWarning(scrLeaf, "Warning.Clone.Leaf.Reference.NotExist.1", scrLeaf.ID);
                return false;
            }

            string refId = refLeaf.LeafID;
            // An empty or null leaf ID on the target leaf cannot be looked up, so the warning is
            // logged against the referenced leaf, not the source leaf.
            if (refId == null || refId.Length == 0)
            {
                _logger.CloneWarning(refLeaf, "Warning.Clone.Leaf.NoLeafId.1", refLeaf.ID);
                return false;
            }
            long LeafObjectId;
            // The PreserveLeafID setting decides which of the submission's lookups turns the leaf
            // ID into an object ID.
            if (_elneren.ConfigurationSettings.PreserveLeafID)
                LeafObjectId = submission.GetLeafObjectIdFromLeafIdPreserveLeafID(refId);
            else
                LeafObjectId = submission.GetLeafObjectIdFromLeafId(refId);

            // An ID of 0 is taken as "not found in this submission". This case is logged through
            // the context's log manager with a structured entry naming the application, sequence
            // and both hrefs, not through the clone-warning logger.
            if (LeafObjectId == 0)
            {
                ILogger logger = (ILogger)this._elneren.ConfigurationSettings.Context.LogManager.GetLogger(typeof(DocContent));
                VELTATIA.TRS.Common.Logging.LogEntry.LogMessages msgs = new VELTATIA.TRS.Common.Logging.LogEntry.LogMessages();
                ILogEntry entry = new VELTATIA.TRS.Common.Logging.LogEntry.LogEntry(msgs.LeafIdNotFound);
                entry.AddArgument("Leaf ID", refId);
                entry.AddArgument("Application", submission.Application.Name);
                entry.AddArgument("Sequence", submission.Sequence.ToString());
                entry.AddArgument("Elneren Href", _elneren.Leaf.HRef);
                entry.AddArgument("doc-content", this._leaf.Name);
                entry.AddArgument("doc-content Href", refLeaf.HRef);
                logger.Warn(entry);

                return false;
            }
            return true;
        }
    }

    /// <summary>
    /// to save reference leaf information 
    /// </summary>
    public class DocContentInfo
    {
        /// <summary>
        /// Set only in the constructor; the readonly fields cannot change after construction.
        /// </summary>
        public readonly long ReferenceNodeKey;
        public readonly string ContentTitle;
        public readonly string FileTagName;
        public readonly string SiteID;
        public DocContentInfo(long referenceNodeKey, string contentTitle, string fileTagName, string siteID)
        {
            this.ReferenceNodeKey = referenceNodeKey;
            this.ContentTitle = contentTitle;
            this.FileTagName = fileTagName;
            this.SiteID = siteID;
        }
    }
}
