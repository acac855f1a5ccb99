/*
 * Builds leaf XML elements during compilation and keeps an in-memory record of earlier
 * submissions, their leaves and files, so leaf checksums can be reused instead of recomputed.
 * LoadSubmission fills the shared EntityContainer from a submission's existing XML documents and
 * returns a disposable that removes those rows again. UpdateChecksum later reads those rows
 * through the submission ID that LoadSubmission assigns. Two appSettings, read once in the
 * constructor, govern reuse, and checksum writes go through DelegateHelper.UpdateChecksum.
 */
using log4net;
using Unity;
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base.Model;
using VELTATIA.TRS.eCTD.Core.Base.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Model;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;

namespace VELTATIA.TRS.eCTD.Core.Base.Compile
{
    public class CompileService : ICompileService
    {
        #region Constants
        protected const string DocIdProperty = "DocId";
        protected const string FileIndProperty = "FileInd";
        protected const string RegDocCodeProperty = "RegDocCode";
        protected const string RegDocNameProperty = "RegDocName";
        protected const string RegFileCodeProperty = "RegFileCode";
        protected const string ValidityDateProperty = "ValidityDate";
        protected const string BusEntityNameProperty = "BusEntityName";
        protected const string AnyDetailsProperty = "AnyDetails";
        protected const string RegFileNameProperty = "RegFileName";
        protected const string CreationDateProperty = "CreationDate";
        protected const string AttEnumTextProperty = "AttEnumText";
        protected const string DocNameProperty = "DocName";
        protected const string RegistrationFileIndicator = "RegistrationFileIndicator";
        protected const string DocId = "DocId";
        protected const string DocName = "DocName";
        protected const string DrugRegistrationDocCode = "DrugRegistrationDocCode";
        protected const string DrugRegistrationDocName = "DrugRegistrationDocName";
        protected const string DrugRegistrationFileCode = "DrugRegistrationFileCode";
        protected const string DrugRegistrationFileName = "DrugRegistrationFileName";
        protected const string DocCreationDate = "DocCreationDate";
        protected const string DocValidityDate = "DocValidityDate";
        protected const string BusinessEntityName = "BusinessEntityName";
        protected const string DrugAttributeEnumText = "DrugAttributeEnumText";
        protected const string AnyDetails = "AnyDetails";
        private const string EaeuRegion = "EAEU";
        #endregion

        #region Variables

        /// <summary>
        /// True unless the RecycleChecksum setting is present and reads as false. It enables reuse
        /// of checksums recorded from a loaded submission.
        /// </summary>
        private readonly bool RecycleChecksum;
        /// <summary>
        /// True unless the UseChecksumCache setting is present and reads as false. It enables the
        /// persistent checksum cache in UpdateChecksum.
        /// </summary>
        private readonly bool UseChecksumCache;

        private readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Instance alias of the static container, so loads and unloads made by any CompileService
        /// are visible to all of them.
        /// </summary>
        private readonly EntityContainer EntityContainer = entityContainer;

        private static readonly EntityContainer entityContainer = new EntityContainer();
        #endregion

        ///////////////////////////////////////
        //             Dependancy            //
        ///////////////////////////////////////
        [Dependency]
        public System.Func<DelegateHelper> DelegateHelper { get; set; }


        /// <summary>
        /// Builds the helper whose UnloadSubmission removes one submission's rows from the
        /// container.
        /// </summary>
        [Dependency]
        public System.Func<EntityContainer, EntityContainer.SubmissionRow, DelegateHelper> DelegateHelperWith2Params { get; set; }

        /// <summary>
        /// Builds a helper with no submission row, so its UnloadSubmission removes nothing.
        /// </summary>
        [Dependency]
        public System.Func<EntityContainer, DelegateHelper> DelegateHelperWithEntityContainer { get; set; }

        /// <summary>
        /// Builds a helper around one leaf element; LoadSubmission passes its GetLastWriteTime when
        /// a new file row is needed.
        /// </summary>
        [Dependency]
        public System.Func<ILeafElement, DelegateHelper> DelegateHelperWith1Param { get; set; }


        /// <summary>
        /// Wraps a raw leaf XML element in the ILeafElement API.
        /// </summary>
        [Dependency]
        public System.Func<IXmlElement, ILeafElement> CreateLeafElement { get; set; }

        #region Constructor
        public CompileService()
        {
            string recycleChecksum = ConfigurationManager.AppSettings["RecycleChecksum"];
            // An absent or empty value means true. Otherwise Convert.ToBoolean parses it, so
            // "False" gives false and text such as "no" throws FormatException.
            RecycleChecksum = StringHelper.IsNullOrEmpty(recycleChecksum, true) || Convert.ToBoolean(recycleChecksum);

            string useChecksumCache = ConfigurationManager.AppSettings["UseChecksumCache"];
            UseChecksumCache = StringHelper.IsNullOrEmpty(useChecksumCache, true) || Convert.ToBoolean(useChecksumCache);
        }
        #endregion

        public virtual ILeafElement CreateLeaf(BaseCompiler srcSub, ILeaf srcLeaf, IFile file,
            IXmlDocument dstNodeGroup)
        {
            // The element is titled and given its operation, attributes, checksum type and file
            // before Copy runs. The customisation hook comes last, so an override sees a fully
            // populated element.
            System.Xml.XmlElement dstLeaf = dstNodeGroup.CreateLeafElement();
            IXmlElement xmlLeaf = dstNodeGroup.GetXmlElement(dstLeaf);
            ILeafElement xmlLeafElement = CreateLeafElement(xmlLeaf);
            dstNodeGroup.AppendTitleElement(dstLeaf, srcLeaf.Handle.Title);
            xmlLeafElement.Operation = srcLeaf.Operation;
            srcSub.SetModifiedFileAttribute(xmlLeafElement, srcLeaf);
            srcSub.SetHRef(dstLeaf, dstNodeGroup, srcLeaf);


            dstNodeGroup.SetTypeAttribute(dstLeaf);

            // The checksum type is the compiler's hash name in lower case; for example, "MD5"
            // becomes "md5".
            xmlLeafElement.ChecksumType = srcSub.HashName.ToLower();
            xmlLeafElement.FileModel = file;

            srcSub.Copy(srcLeaf, xmlLeafElement);

            SetCustomizedLeafProperties(srcLeaf, xmlLeafElement);

            return xmlLeafElement;
        }

        /// <summary>
        /// Set customized leaf properties. Must be override in sub class if addtional
        /// properties should be set.
        /// </summary>
        /// <param name="srcLeaf"></param>
        /// <param name="xmlLeafElement"></param>
        public virtual void SetCustomizedLeafProperties(ILeaf srcLeaf, ILeafElement xmlLeafElement)
        {
        }


        public virtual EntityContainer.FileRow GetOrCreateFile(string fullHRef, Func<DateTime> getLastWriteTime)
        {
            // A null or empty href gets no file row, and null is returned.
            if (StringHelper.IsNullOrEmpty(fullHRef, false)) return null;

            EntityContainer.FileDataTable table = EntityContainer.File;
            EntityContainer.FileRow file = null;

            // Check to see if the file already exists in the table
            foreach (EntityContainer.FileRow fileRow in table)
            {
                // Linear scan with exact, case-sensitive comparison of the full href; the first
                // match wins.
                if (fileRow.FullHRef == fullHRef)
                {
                    file = fileRow;
                    break;
                }
            }

            // Create a new file entry in the table when the file does not exist
            if (file == null)
            {
                // Only the insertion is locked. getLastWriteTime is called only when a new row is
                // created, and its result is passed to that row.
                lock (table)
                {
                    file = table.AddFileRow(fullHRef, null, getLastWriteTime());
                }

            }

            return file;
        }

        public virtual IDisposable LoadSubmission(IXmlSubmission submission)
        {
            try
            {
                // When DeleteBeforeCompile is set, previous documents are ignored, so nothing is
                // recorded for reuse.
                bool deleteBeforeCompile = submission.Settings.Job.Options.DeleteBeforeCompile;
                IXmlDocument[] xmlDocuments = null;
                if (deleteBeforeCompile)
                {
                    xmlDocuments = null;
                }
                else
                {
                    xmlDocuments = submission.Documents?.XmlDocuments;
                }

                // With no documents, or with any null document, nothing is recorded. The returned
                // disposable's helper then has no submission row, and its unload does nothing.
                if (xmlDocuments == null || xmlDocuments.Any(document => document == null))
                {
                    return new VELTATIA.TRS.Common.Utility.Misc.Disposable(DelegateHelperWithEntityContainer(EntityContainer).UnloadSubmission);
                }
                // The submission's time stamp comes from the first document's DMS file.
                // UpdateChecksum compares it with a file's last write time to decide whether
                // recorded checksums are still current.
                DateTime submissionLastWriteTime = xmlDocuments[0].DmsFile.Handle.LastWriteTime;
                EntityContainer.SubmissionRow submissionRow = EntityContainer.Submission.AddSubmissionRow(submissionLastWriteTime);
                // UpdateChecksum later finds the submission row through this ID.
                submission.ID = submissionRow.Id;

                // The foreach casts each document to the concrete XmlDocument. Every leaf adds one
                // leaf row, and leaves with the same full href share one file row.
                foreach (XmlDocument xmlDocument in xmlDocuments)
                {
                    foreach (ILeafElement leaf in xmlDocument.LeafElements)
                    {
                        EntityContainer.FileRow fileRow = GetOrCreateFile(leaf.FullHRef, DelegateHelperWith1Param(leaf).GetLastWriteTime);

                        EntityContainer.Leaf.AddLeafRow(submissionRow, leaf.Id, leaf.Checksum, leaf.HRef, fileRow, leaf.ModifiedFile, leaf.Operation.ToString());
                    }
                }
                // Disposing the result removes this submission's row and any file rows that no
                // other submission's leaves use.
                return new VELTATIA.TRS.Common.Utility.Misc.Disposable(DelegateHelperWith2Params(EntityContainer, submissionRow).UnloadSubmission);
            }
            catch (Exception exception)
            {
                // The exception is logged and rethrown, so callers still see the failure.
                Log.Error("LoadSubmission threw exception: ", exception);
                throw;
            }
        }

        public virtual void UpdateChecksum(ILeaf leaf, bool isCompiling, string localChecksum,
          Func<string> getChecksum, Func<string> getCachedChecksum, DelegateHelper.SetChecksum setCachedChecksum, string regionName)
        {
            // For the EAEU region only PDF leaves get a checksum. The content type of leaf.File
            // decides, or the leaf element's extension when there is no file, compared
            // case-insensitively.
            if (regionName == EaeuRegion)
            {
                ILeafElement leafElement = leaf as ILeafElement;
                bool isPDFExtension = leaf.File != null ? string.Equals(leaf.File.ContentType.Value, "pdf", StringComparison.OrdinalIgnoreCase) : string.Equals(leafElement.Extension, "pdf", StringComparison.OrdinalIgnoreCase);
                if (!isPDFExtension) return;
            }

            IFile file = leaf.FileModel;

            // Each setChecksum call writes the leaf, the file model and, when caching is on, the
            // cache callback.
            DelegateHelper.SetChecksum setChecksum = new DelegateHelper(leaf, file, UseChecksumCache, setCachedChecksum).UpdateChecksum;

            // The cases are tried in order. A delete operation or a supplied local checksum wins,
            // and while compiling a fresh checksum is taken. A file model that already has a
            // checksum sets only leaf.Checksum, bypassing setChecksum. Then the cache is tried,
            // then recycling, and otherwise a fresh checksum is taken.
            if (leaf.Operation == Operation.delete || !StringHelper.IsNullOrEmpty(localChecksum, false))
                setChecksum(localChecksum);
            else if (isCompiling)
                setChecksum(getChecksum());
            else if (!StringHelper.IsNullOrEmpty(file.Checksum, false))
                leaf.Checksum = getChecksum();
            else if (UseChecksumCache)
                setChecksum(getCachedChecksum());
            else if (RecycleChecksum)
            {
                // Found through the ID assigned by LoadSubmission; it is null when that submission
                // was never loaded or has been unloaded.
                EntityContainer.SubmissionRow submissionRow = EntityContainer.Submission.FindById(leaf.Submission.ID);

                // A missing row, or a submission recorded as older than the file's last write
                // time, means the recorded checksums may be stale, so a fresh one is taken.
                if (submissionRow == null || submissionRow.LastWriteTime < file.LastWriteTime)
                    setChecksum(getChecksum());
                else
                {
                    // Collects the distinct checksums of this submission's leaf rows that point at
                    // the same file, stopping at two. For example, rows "a" and "a" give one
                    // value, which is reused, while "a" and "b" give two, so the checksum is
                    // recomputed; no matching rows also recomputes.
                    StringCollection checksums = new StringCollection();
                    foreach (EntityContainer.LeafRow row in EntityContainer.Leaf)
                    {
                        if (row.SubmissionId == submissionRow.Id && !row.IsFileIdNull() &&
                            row.FileId == file.Id)
                        {
                            string checksum = row.Checksum;
                            if (!checksums.Contains(checksum)) checksums.Add(checksum);
                            if (checksums.Count >= 2) break;
                        }
                    }

                    if (checksums.Count == 1)
                    {
                        setChecksum(checksums[0]);
                    }
                    else
                    {
                        setChecksum(getChecksum());
                    }
                }
            }
            else
            {
                setChecksum(getChecksum());
            }
        }
    }
}
