/*
 * Builds the ELNEREN parts of a compiled submission on top of BaseCompiler. GetLeaves and GetStfs
 * both walk Application.Submissions and keep only those whose sequence is not past
 * Settings.SourceSequence. ProcessDocContent turns the ELNEREN documents chosen by GetStfs into
 * doc-content elements through GetDocContents and the injected CreateDocContent factory, then
 * inserts them into the XML document. CopyUtilityFiles copies schema DTDs and style sheets into
 * util folders of the working submission directory. A failure for a single file or doc content is
 * logged through CompileSettings.Logger and the loop goes on, while other copy failures are logged
 * and rethrown.
 */
using System;
using System.Collections;
using System.Xml;

using Unity;

using log4net;
using LogManager = log4net.LogManager;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Base.Agents;
using VELTATIA.TRS.eCTD.Core.Base.Compile;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.eCTD.Core.Interface.Compile;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;

using ILeaf = VELTATIA.TRS.eCTD.Core.Interface.Agents.ILeaf;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    public partial class Compiler : BaseCompiler, ICompiler
    {
        /// <summary>
        /// Backing field for SchemaElnerenCompiler; SetTypeAttribute reads the XLink namespace from
        /// it.
        /// </summary>
        private ISchema schemaElnerenCompiler = null;

        public Compiler()
        {
        }

        public Compiler(IApplicationBase application, ISubmission submission, IXmlSubmission xmlSubmission)
            : base(application, submission, xmlSubmission)
        {
        }

        /// <summary>
        /// Injected by Unity; SelectElneren calls it for each DTD or mapping DTD leaf to read that
        /// leaf's ELNEREN.
        /// </summary>
        [Dependency]
        public Func<IElneren> CreateElnerenObject { get; set; }

        /// <summary>
        /// Optional factory: when Unity leaves it null, SetTypeAttribute writes nothing.
        /// </summary>
        [Dependency]
        public Func<IAttributeNames> GetAttributeNames { get; set; }

        /// <summary>
        /// Factory used by GetDocContents to build one doc content from this compiler, the owning
        /// ELNEREN, the agent leaf and the schema.
        /// </summary>
        [Dependency]
        public Func<ISubmissionBase, IElneren, ILeaf, ISchema, IDocContent> CreateDocContent { get; set; }

        public ISchema SchemaElnerenCompiler
        {
            get { return this.schemaElnerenCompiler; }
            set { this.schemaElnerenCompiler = value; }
        }

        /// <summary>
        /// Subclasses can return false to stop SetTypeAttribute from writing the XLink type
        /// attribute.
        /// </summary>
        protected virtual bool IsTypeRequired
        {
            get { return true; }
        }

        /// <summary>
        /// Writes the XLink type attribute with the value "simple" onto the leaf element. The
        /// attribute name comes from IAttributeNames and the namespace from SchemaElnerenCompiler;
        /// nothing is written when the type is not required or no attribute names are available.
        /// </summary>
        public virtual void SetTypeAttribute(XmlElement leafElement)
        {
            IAttributeNames attributeNames = (this.GetAttributeNames != null) ? this.GetAttributeNames() : null;
            if (this.IsTypeRequired && attributeNames != null)
            {
                leafElement.SetAttribute(attributeNames.Type, SchemaElnerenCompiler.XLinkNamespace, @"simple");
            }
        }

        /// <summary>
        /// Collects the non-placeholder leaves of the IchFolder of each submission up to the source
        /// sequence. Example: with source sequence 0002, leaves of 0000, 0001 and 0002 are added in
        /// the order of Application.Submissions and 0003 is skipped. Submissions without that
        /// folder add nothing.
        /// </summary>
        protected virtual LeafObjectCollection GetLeaves()
        {
            LeafObjectCollection leaves = new LeafObjectCollection();
            foreach (BaseCompiler submission in this.Application.Submissions)
            {
                ISequenceNumber submissionSeq = submission.Sequence;
                ISequenceNumber sourceSeq = this.Settings.SourceSequence;
                // Sequences are compared as integers through ToInt32, so any submission later than
                // the source is left out.
                if (submissionSeq.ToInt32() > sourceSeq.ToInt32()) continue;

                IFolder regional = submission.IchFolder;
                if (regional == null) continue;

                foreach (ILeafObject o in regional.Handle.Leaves)
                {
                    if (o.IsPlaceholder) continue;

                    leaves.Add(o);
                }
            }

            return leaves;
        }

        /// <summary>
        /// Copies DTDs first, then style sheets. Single-file failures are logged inside the two
        /// helpers. Anything else, such as a failure creating a target directory, is logged here
        /// with the text from HandleMessageException and rethrown.
        /// </summary>
        protected virtual void CopyUtilityFiles(ISchema schema)
        {
            try
            {
                this.CopyDtdFiles(schema);
                this.CopyStyleSheetFiles(schema);
            }
            catch (Exception ex)
            {
                string leafHRef = Settings.Logger.HandleMessageException(@"CopyUtilityFiles", ex);
                CompileSettings.Logger.CompileError(this as IIdObject, ex, @"Error.Compile.CopyFiles.Failed.1", leafHRef);
                throw;
            }
        }

        /// <summary>
        /// A null schema gives an empty file list, but the util\dtd directory is still created.
        /// Each file is copied on its own, so a failing file is logged and the remaining ones are
        /// still copied.
        /// </summary>
        protected virtual void CopyDtdFiles(ISchema schema)
        {
            FileInfo[] dtds = schema == null ? new FileInfo[] { } : schema.DtdFiles;

            IDirectory directory = CompileSettings.DmsWorkingSubmissionDirectory.CreateSubDirectory(@"util\dtd");
            foreach (FileInfo d in dtds)
            {
                try
                {
                    CopyDtdFile(directory, d);
                }
                catch (Exception ex)
                {
                    CompileSettings.Logger.CompileError(this as IIdObject, ex, @"Error.Compile.CopyDtdFile.Failed.2", d.FullName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Same pattern as CopyDtdFiles, for style sheets and the util\style directory.
        /// </summary>
        protected virtual void CopyStyleSheetFiles(ISchema schema)
        {
            FileInfo[] stylsheets = schema == null ? new FileInfo[] { } : schema.StyleSheetFiles;

            IDirectory directory = CompileSettings.DmsWorkingSubmissionDirectory.CreateSubDirectory(@"util\style");
            foreach (FileInfo f in stylsheets)
            {
                try
                {
                    CopyStyleSheetFile(directory, f);
                }
                catch (Exception ex)
                {
                    CompileSettings.Logger.CompileError(this as IIdObject, ex, @"Error.Compile.CopyStyleSheetFile.Failed.2", f.FullName, ex.Message);
                }
            }
        }

        /// <summary>
        /// Copies one file into the directory, passing the target document type and version from
        /// Settings. A null directory skips the copy without a log entry.
        /// </summary>
        protected virtual void CopyDtdFile(IDirectory directory, FileInfo file)
        {
            if (directory == null)
                return;

            directory.CopyFrom(file, this.Settings.TargetDocumentType, this.Settings.TargetVersion);
        }

        /// <summary>
        /// Same steps as CopyDtdFile, overridable separately for style sheets.
        /// </summary>
        protected virtual void CopyStyleSheetFile(IDirectory directory, FileInfo file)
        {
            if (directory == null)
                return;

            directory.CopyFrom(file, this.Settings.TargetDocumentType, this.Settings.TargetVersion);
        }

        /// <summary>
        /// Inserts one doc-content element per document before the "elneren-sd-dc" template holder, so
        /// the inserted elements keep the order GetDocContents returns and the holder stays after
        /// them.
        /// </summary>
        protected virtual void ProcessDocContent(IXmlDocument xmlDocument, IElneren currentElneren)
        {
            // Finds the placeholder element whose templatenodeid is elneren-sd-dc; its parent
            // receives the new elements.
            string stfdcXPath = String.Format(@"//*[@nodetype='templateholder' and @templatenodeid='{0}']", @"elneren-sd-dc");
            IXmlElement templateDocContentElement = xmlDocument.DocumentElement.SelectSingleElement(stfdcXPath);
            IXmlElement templateParent = templateDocContentElement.ParentElement;

            IElneren[] stfs = GetStfs(currentElneren);
            foreach (IDocContent docContent in GetDocContents(stfs, xmlDocument.Schema))
            {
                try
                {
                    IXmlElement element = docContent.XmlElement;
                    // ProcessProperty then fills the element returned by InsertBefore.
                    IXmlElement docContentElement = templateParent.InsertBefore(element, templateDocContentElement);
                    docContent.ProcessProperty(docContentElement);
                }
                catch (Exception ex)
                {
                    // A failing doc content is logged with its leaf ID and skipped; the remaining
                    // ones are still inserted.
                    CompileSettings.Logger.CompileError(this as IIdObject, ex, @"Error.Compile.DocContent.Failed.2", docContent.LeafObject.LeafID, ex.Message);
                }
            }
        }

        /// <summary>
        /// In a cumulative submission this returns, in submission order, the ELNEREN of the current
        /// study found in each submission up to the source sequence. Submissions lacking it are
        /// skipped, so the array may be empty. Otherwise only the current ELNEREN is used.
        /// </summary>
        protected virtual IElneren[] GetStfs(IElneren currentElneren)
        {
            if (this.CompileSettings.IsCumulativeSubmission)
            {
                ArrayList stfs = new ArrayList();
                ISubmissionBase[] submissions = this.Application.Submissions;
                foreach (ISubmissionBase sub in submissions)
                {
                    if ((SequenceNumber)sub.Sequence > (SequenceNumber)this.Settings.SourceSequence)
                        continue;

                    IElneren elneren = SelectElneren(currentElneren.StudyID, sub);
                    if (elneren != null) stfs.Add(elneren);
                }

                return (IElneren[])stfs.ToArray(typeof(IElneren));
            }
            else
            {
                return new IElneren[] { currentElneren };
            }
        }

        /// <summary>
        /// The ELNEREN of the study in the submission; null when the submission has none.
        /// </summary>
        protected virtual IElneren SelectElneren(string studyId, ISubmissionBase submission)
        {
            // Only ELNEREN DTD and mapping DTD leaves are read as ELNEREN, and the first one with
            // a matching study ID is returned.
            foreach (ILeafObject leaf in submission.Handle.Leaves)
            {
                if (leaf.LeafType != Common.Data.Interface.Enums.LeafType.ElnerenDtd && leaf.LeafType != Common.Data.Interface.Enums.LeafType.MappingDtd)
                {
                    continue;
                }
                IElneren elneren = CreateElnerenObject().GetElneren(leaf);
                // Study IDs match after trimming and ignoring case, for example " S-01" and
                // "s-01"; two null IDs also match.
                if (elneren != null && string.Equals(elneren.StudyID?.Trim(), studyId?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return elneren;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one doc content per distinct ReferenceLeafNodeKey over all non-placeholder leaves
        /// of the given ELNEREN documents. A later leaf with a key already seen replaces the
        /// earlier entry and moves to the end. Example: if sequences 0000 and 0001 both hold a leaf
        /// with key 7, only the doc content made from 0001 remains, placed after the entries added
        /// before it.
        /// </summary>
        protected virtual IDocContent[] GetDocContents(IElneren[] stfs, ISchema schema)
        {
            ArrayList docContentArray = new ArrayList();
            foreach (IElneren elneren in stfs)
            {
                foreach (ILeafObject leaf in elneren.NodeGroup.RootFolder.GetLeafNodes())
                {
                    if (leaf.IsPlaceholder) continue;

                    IDocContent docContent = null;
                    ILeaf leafObject;

                    foreach (IDocContent dc in docContentArray)
                    {
                        if (dc.LeafObject.ReferenceLeafNodeKey == leaf.ReferenceLeafNodeKey)
                        {
                            docContent = dc;
                            break;
                        }
                    }

                    if (docContent != null) docContentArray.Remove(docContent);

                    // Each kept leaf is wrapped as an agent leaf of this compiler before its doc
                    // content is created.
                    leafObject = this.CreateAgentsLeafWith2Params(this as ISubmissionBase, leaf);

                    docContentArray.Add(this.CreateDocContent(this as ISubmissionBase, elneren, leafObject, schema));
                }
            }

            return (IDocContent[])docContentArray.ToArray(typeof(IDocContent));
        }

        /// <summary>
        /// Logger named after the declaring type, found through reflection.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
