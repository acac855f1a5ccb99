/*
 * Wraps a stored submission folder record (Handle) as a navigable eCTD folder node, and turns
 * imported leaf elements into stored leaf records. Parent, sub-folder and leaf wrappers are built
 * on demand through injected factories, and CreateInstance picks the node-extension or plain
 * folder wrapper from the record's folder type. CreateLeaf places the leaf's file in the document
 * management store through CreateFileObject, or only records metadata when the Dms.Skip setting is
 * on. It then fills the leaf record, persists it, writes audit entries and attaches it to this
 * folder's record. The matching members score candidate folders of another submission by template
 * node id, attributes and leaf path, and pick the highest score.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;

using log4net;
using Unity;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface.Xml;
using VELTATIA.TRS.eCTD.Core.Interface.Agents;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Interface.Dms;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Win.Base;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Utilities;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using Agents = VELTATIA.TRS.eCTD.Core.Interface.Agents;
using IFolder = VELTATIA.TRS.eCTD.Core.Interface.IFolder;
using INode = VELTATIA.TRS.eCTD.Core.Interface.Agents.INode;
using INodeExtension = VELTATIA.TRS.eCTD.Core.Interface.INodeExtension;
using DmsRendition = VELTATIA.TRS.WCF.DMS.Domain.DmsRendition;

#endregion

namespace VELTATIA.TRS.eCTD.Core.Base
{
    public class Folder : IFolder, IFolderNode
    {
        #region Member fields

        private static readonly ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected readonly IXmlElement _element = null;
        protected string _name = null;
        private Interface.Agents.INodeGroup _nodeGroup;
        private ISubmissionBase _submission = null;
        private IConfigurationSettings _settings = null;
        private IFolder _parent = null;
        private IFolder[] _subFolders = null;
        private ISchemaInfo _schemaInfo = null;

        #endregion

        #region Constructors

        [InjectionConstructor]
        public Folder()
        {
        }

        /// <summary>
        /// Sets Handle and the submission field directly, but leaves _settings unset, because only
        /// the Submission setter assigns it; members that read _settings need Submission to be set
        /// first.
        /// </summary>
        public Folder(IFolderObject rawFolder, ISubmissionBase submission)
        {
            this.Handle = rawFolder;
            _submission = submission;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Factory for plain folder wrappers, used by CreateInstance and by GetCompatibleNodeFrom
        /// to get a folder that does the scoring.
        /// </summary>
        [Dependency]
        public Func<IFolder> FolderObject { get; set; }

        [Dependency]
        public Func<NodeExtension> NodeExtensionObject { get; set; }

        [Dependency]
        public Func<Interface.Agents.ILeaf> LeafObject { get; set; }

        [Dependency]
        public Func<ISubmissionBase, ILeafObject, Interface.Agents.ILeaf> CreateLeaf2Params { get; set; }

        [Dependency]
        public Func<IXmlElement, ILeafElement> CreateLeafElement { get; set; }

        [Dependency]
        public Func<ISubmissionBase, VELTATIA.TRS.Common.Core.Interface.INodeGroup, Interface.Agents.INodeGroup> CreateAgentNodeGroup { get; set; }

        [Dependency]
        public Func<ILeafObject> CreateLeafObjectInstance { get; set; }

        [Dependency]
        public Func<IDmsDocument> CreateDmsDocumentInstance { get; set; }

        [Dependency]
        public Func<IDmsDocument, IDmsVersion> CreateDmsVersionInstance { get; set; }

        [Dependency]
        public Func<IDmsVersion, IDmsRendition> CreateDmsRenditionInstance { get; set; }

        [Dependency]
        public Lazy<FileSystemUtil> FileSystemUtil { get; set; }

        public IFolderObject Handle { get; set; }
        /// <summary>
        /// Read from the Dms.Skip app setting on every access; a missing key gives false, and text
        /// that is neither true nor false makes Convert.ToBoolean throw FormatException.
        /// </summary>
        protected bool SkipDmsOperation { get { return Convert.ToBoolean(ConfigurationManager.AppSettings["Dms.Skip"]); } }

        [Dependency]
        public Lazy<VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile> FileService { get; set; }

        [Dependency]
        public Lazy<IServiceHelper> ServiceHelper { get; set; }

        [Dependency]
        public Lazy<IFileObject> FileObjectService { get; set; }

        #endregion

        #region IChapter Members

        /// <summary>
        /// Built on first read from the record's node group and the current submission, then
        /// cached, so a later change of Submission does not rebuild it.
        /// </summary>
        public Interface.Agents.INodeGroup NodeGroup
        {
            get
            {
                if (_nodeGroup == null)
                    _nodeGroup = CreateAgentNodeGroup(_submission, Handle.NodeGroup);
                return _nodeGroup;
            }
        }

        /// <summary>
        /// Uses the submission's own folder as the target folder.
        /// </summary>
        public virtual ILeafObject CreateLeaf(ILeafElement leaf, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            return CreateLeaf(leaf, SubmissionFolder, targetDocumentType, targetVersion);
        }

        public virtual ILeafObject CreateLeaf(ILeafElement leaf, IDirectory submissionFolder,
            DocumentType targetDocumentType, NextVersion targetVersion)
            {
            IDmsRendition rendition = null;

            //Data
            ServiceHelper.Value.LoginService.User = _settings.User;
             ILeafObject o =CreateLeafObjectInstance();
          
            // Deleted leaves get no DMS folder and no file: the rendition stays null and
            // FileLocator keeps its default value.
            if (leaf.Operation != VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Delete)
            {
                IDirectory newSubmissionFolder = null;
                // With Dms.Skip on, the submissionFolder argument is used; otherwise the
                // submission's own folder is used. A null choice means no DMS folder is created.
                if (SkipDmsOperation)
                    newSubmissionFolder = submissionFolder == null ? null : leaf.CreateDmsFolder(submissionFolder);
                else
                    newSubmissionFolder = SubmissionFolder == null ? null : leaf.CreateDmsFolder(SubmissionFolder);
                // With a null folder, CreateFileObject only links the already converted file
                // instead of storing a copy.
                rendition = CreateFileObject(leaf, newSubmissionFolder, targetDocumentType, targetVersion);
                // No DMS folder means the leaf's file is tracked on disk.
                if (newSubmissionFolder == null)
                    o.FileLocator = Common.Data.Interface.Enums.FileLocator.Disk;
            }
            o.DmsRendition = rendition;
            o.ParentFolder = Handle;
            o.Operation = leaf.Operation;
            o.SortOrder = leaf.SortOrder;
            o.LeafID = leaf.Id;
            o.Checksum = leaf.Checksum;
            o.HRef = leaf.HRefToSubmission;

            // The display name is the stored file's name, or null when the leaf object has no
            // FileObject.
            string displayName = o.FileObject == null ? null : o.FileObject.Name;
            string description = leaf.Title;
            // An empty or null title falls back to the display name passed through
            // FileObjectService.RemoveInvalidXMLCharacters; if the display name is empty too, the
            // description stays as it was.
            if (description == null || description == string.Empty)
            {
                if (displayName != null && displayName != string.Empty)
                {
                    description = FileObjectService.Value.RemoveInvalidXMLCharacters(displayName, 512);
                }
            }
            // Name and Description always get the same text.
            o.Name = o.Description = description;

            // Reading LeafType can throw the DMS FileNotFoundException; the leaf is then typed
            // New3 and creation goes on.
            try
            {
                o.LeafType = leaf.LeafType;
            }
            catch (Base.Dms.FileNotFoundException)
            {
                o.LeafType = Common.Data.Interface.Enums.LeafType.New3;
            }

            // New leaves start their own life cycle with origin 0; other leaves copy
            // LifeCycleOrigin from the leaf they modify, when one is found.
            if (leaf.Operation == VELTATIA.TRS.Common.Data.Interface.Enums.Operation.New)
                o.LifeCycleOrigin = 0;
            else
            {
                // Any failure resolving the modified file, submission or leaf is only logged at
                // Info level. The leaf is still stored, keeping any of these fields that were set
                // before the failure.
                try
                {
                    o.ModifiedFile = leaf.GetModifiedFileIdPath(Submission.Application);
                    o.ModifiedSubmission = leaf.GetModifiedSubmission(Submission.Application);
                    ILeafObject origin = o.ModifiedLeaf;
                    if (origin != null)
                        o.LifeCycleOrigin = origin.LifeCycleOrigin;
                }
                catch (Exception)
                {
                    Log.Info("Cannot get origin leaf of " + o.HRef);
                }                
            }

            // The record is inserted into the database first, then the created and imported audit
            // entries are logged with name, leaf id and display name, and only then is the leaf
            // attached to this folder's record.
            o.InsertDb();

            _settings.Logger.Log(o,
                "AuditTrail.Leaf.Created.3",
                new string[] { o.Name, o.LeafID, displayName });
            _settings.Logger.Log(o,
                "AuditTrail.Leaf.Imported.3",
                new string[] { o.Name, o.LeafID, displayName });

            Handle.InsertLeaf(o);

            return o;
        }

        /// <summary>
        /// Delegates to the submission, so it throws NullReferenceException when no submission is
        /// set.
        /// </summary>
        public IDirectory SubmissionFolder
        {
            get { return _submission.SubmissionFolder; }
        }

        public IFolder ParentFolder
        {
            get
            {
                // Only a non-null parent is cached; for a top-level folder the record is checked
                // again on every read and null is returned.
                if (_parent == null)
                {
                    if (Handle.ParentFolder != null)
                        _parent = CreateInstance(Handle.ParentFolder, _submission);
                }
                return _parent;
            }
        }

        public virtual IFolder[] SubFolders
        {
            get
            {
                // Wrappers are built once and cached, so later changes to the record's sub-folders
                // are not picked up. Each child goes through CreateInstance, so node-extension
                // records get the extension wrapper.
                if (_subFolders == null)
                {
                    System.Collections.IList folders = Handle.SubFolders;
                    List<IFolder> subNodes = new List<IFolder>();
                    foreach (IFolderObject folder in folders)
                    {
                        subNodes.Add(CreateInstance(folder, _submission));
                    }

                    _subFolders = subNodes.ToArray();
                }
                return _subFolders;
            }
        }

        /// <summary>
        /// Create node extension
        /// </summary>
        /// <param name="nodeExtension"></param>
        /// <returns></returns>
        public VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup CreateNodeExtension(INodeExtension nodeExtension)
        {
            // Passes this folder to the node group as the owner of the new extension.
            return NodeGroup.CreateNodeExtension(this, nodeExtension);
        }

        /// <summary>
        /// Open node extension
        /// </summary>
        /// <param name="nodeExtension"></param>
        /// <returns></returns>
        public VELTATIA.TRS.eCTD.Core.Interface.Agents.INodeGroup OpenNodeExtension(INodeExtension nodeExtension)
        {
            return NodeGroup.OpenNodeExtension(nodeExtension);
        }

        public string TemplateNodeId
        {
            get { return Handle.TemplateNodeID; }
        }

        public Interface.Agents.ILeaf[] Leaves
        {
            get
            {
                // Unlike SubFolders, leaves are not cached: every read builds new leaf wrappers
                // through CreateLeaf2Params.
                LeafObjectCollection list = Handle.GetLeafNodes() as LeafObjectCollection;
                List<Interface.Agents.ILeaf> leaves = new List<Interface.Agents.ILeaf>(list.Count);

                foreach (ILeafObject leaf in list)
                    leaves.Add(CreateLeaf2Params(_submission, leaf));

                return leaves.ToArray();
            }
        }

        public void CopyTo(IFolder folder, DocumentType targetDocumentType)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region ISubmissionNode Members

        public Interface.Agents.ISubmissionBase Submission
        {
            get { return _submission; }
            // Also copies the submission's Settings into _settings, so setting null throws
            // NullReferenceException.
            set
            {
                _submission = value;
                _settings = _submission.Settings;
            }
        }

        #endregion

        #region IChapter MembersEx

        public virtual string Title
        {
            get { throw new NotImplementedException(); }
        }

        public virtual bool HasEAF()
        {
            throw new NotImplementedException();
        }

        public virtual bool HasEafNewApplication()
        {
            throw new NotImplementedException();
        }

        public virtual bool HasEafVariation()
        {
            throw new NotImplementedException();
        }

        public virtual bool HasEafRenewal()
        {
            throw new NotImplementedException();
        }

        #endregion

        #region MatchCompatibility Members

        public virtual IFolderObject GetCompatibleNodeFrom(ISubmissionBase submission, ref Dictionary<long, double> offsetSortOrderDic)
        {
            string templateNodeId = Handle.TemplateNodeID;
            // A folder without a template node id has no counterpart, so null is returned.
            if (StringHelper.IsNullOrEmpty(templateNodeId, true))
                return null;

            // Candidates are the other submission's folders that share this template node id. A
            // fresh folder from the factory scores them against this record with the other
            // submission's settings and returns the top scorer, or null.
            IEnumerable<IFolderObject> folders = submission.Handle.FindFolders(templateNodeId);

            IFolderObject matchNode = this.FolderObject()
                .Select(folders, this.Handle, submission.Settings);

            return matchNode;
        }

        public IFolder CreateInstance(IFolderObject rawFolder, ISubmissionBase submission)
        {
            if (rawFolder == null)
                return null;
            IFolder node = null;
            // Node-extension records get the extension wrapper; all other folder types get the
            // plain one.
            if (rawFolder.FolderType == Common.Data.Interface.Enums.FolderType.NodeExtension)
            {
                node = NodeExtensionObject();
            }
            else
            {
                node = FolderObject();
            }
            // Handle is set before Submission, and the Submission setter also loads the settings
            // the wrapper needs later.
            node.Handle = rawFolder;
            node.Submission = submission;
            return node;
        }

        /// <summary>
        /// Select the folder with the highest match score
        /// </summary>
        /// <param name="folders"></param>
        /// <param name="source"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public virtual IFolderObject Select(IEnumerable<IFolderObject> folders, IFolderObject source, Interface.IConfigurationSettings settings)
        {
            // Hashtable.Add throws ArgumentException if the same folder appears twice in folders.
            Hashtable scores = new Hashtable();
            foreach (IFolderObject f in folders)
            {
                byte score = Match(f, source, settings);

                scores.Add(f, score);
            }

            return (IFolderObject)GetMaxScoreObject(scores);
        }

        /// <summary>
        /// Get the first object with the highest score
        /// </summary>
        /// <param name="scores"></param>
        /// <returns></returns>
        public virtual object GetMaxScoreObject(Hashtable scores)
        {
            // Entries are grouped by score, and the first of the top group is returned, or null
            // when there is none. Ties follow Hashtable enumeration order, not input order: with
            // scores A=2, B=3 and C=3, either B or C can come back.
            return GetMaxScoreObjects(scores.Cast<DictionaryEntry>().ToLookup(de => (byte)de.Value, de => de.Key)).FirstOrDefault();
        }

        public virtual IEnumerable<T> GetMaxScoreObjects<T>(ILookup<byte, T> scores)
        {
            // An empty lookup gives 0, and a top score of 0 means nothing matched, so an empty
            // sequence is returned; otherwise every object sharing the top score comes back.
            byte maxScore = scores.Any() ? scores.Max(s => s.Key) : (byte)0;

            // All match fail
            if (maxScore == 0)
                return Enumerable.Empty<T>();

            return scores[maxScore];
        }

        public virtual IFolderObject Select(IConfigurationSettings settings, IEnumerable<IFolderObject> folders, INode node, bool compile)
        {
            Hashtable scores = new Hashtable();

            foreach (IFolderObject f in folders)
            {
                // A node that is not an IXmlElement adds no scores, so the result is null.
                IXmlElement xe = node as IXmlElement;
                if (xe != null)
                {
                    byte score = Match(settings, f, xe, compile);

                    scores.Add(f, score);
                }// node is xml element
            }// search all folders

            return (IFolderObject)GetMaxScoreObject(scores);
        }

        public virtual byte Match(IFolderObject folder, StringDictionary values, IConfigurationSettings settings)
        {
            byte score = 1;
            // The score comes from settings.FolderGetMatchScore alone.
            score = settings.FolderGetMatchScore(folder, values);
            return score;
        }

        /// <summary>
        /// Match with document XML element. document has prior
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="folder"></param>
        /// <param name="element"></param>
        /// <param name="compile"></param>
        /// <returns></returns>
        public virtual byte Match(IConfigurationSettings settings, IFolderObject folder, IXmlElement element, bool compile)
        {
            // Scores 0 when element.HasTemplateNodeId rejects the folder's name.
            if (!element.HasTemplateNodeId(folder.Name))
                return 0;

            // Match only the "management type" 
            if (element.HasNodeType)
            {
                // When the element declares a node type, holder elements match only Holder
                // folders, and non-holder elements match only other folder types.
                if (element.IsTemplateHolder != (folder.FolderType == Common.Data.Interface.Enums.FolderType.Holder))
                    return 0;
            }

            StringDictionary folderAttributes = new StringDictionary();
            // RecursiveAttribute is flattened into one dictionary, and the first occurrence of a
            // name wins. StringDictionary compares keys case-insensitively, so names that differ
            // only in case count as duplicates.
            foreach (XmlAttribute xAttr in element.RecursiveAttribute)
            {
                if (folderAttributes.ContainsKey(xAttr.Name))
                {
                    continue;
                }

                // xml:lang is kept only when it comes from a pi-doc element.
                if (xAttr.Name == "xml:lang"
                    && xAttr.OwnerElement.Name != "pi-doc")
                {
                    continue;
                }
                // An empty issue-date is skipped, so a later non-empty one can still be taken.
                if ((xAttr.Name == "issue-date") && (xAttr.Value == ""))
                {
                    continue;
                }
                folderAttributes.Add(xAttr.Name, xAttr.Value);
            }

            byte score = Match(folder, folderAttributes, settings);
            
            // The leaf-path bonus is added only to a positive base score, so a rejected folder
            // stays at 0.
            if (score > 0)
            {
                string leafPath = folder.LeafPath;
                if (leafPath != null && leafPath.Length > 0)
                {
                    //HREF can be too long. The file path part in element could be trunked.
                    string elementLeafPath = element.LeafPath;
                    if (elementLeafPath != null && elementLeafPath.Length > 0)
                    {
                        // A folder with a leaf path gains one point when that path equals the
                        // element's leaf path, ignoring case; for example, a base score of 2
                        // becomes 3.
                        if (String.Compare(leafPath, elementLeafPath, true) == 0)//Ignore difference between case code page
                            score++;
                    }
                    else
                    {
                        // When the element has no leaf path, the leaf's href to the submission is
                        // searched for the folder's leaf path instead, as a case-sensitive
                        // substring test.
                        string hrefToSubmission = this.CreateLeafElement(element).HRefToSubmission;//Modify to leaf element.
                        if (hrefToSubmission != null && hrefToSubmission.IndexOf(leafPath) >= 0)
                            score++;
                    }

                    
                }
            }
            return score;
        }

        /// <summary>
        /// Match with folder, folder has prior
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="source"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        public virtual byte Match(IFolderObject folder, IFolderObject source, IConfigurationSettings settings)
        {
            StringDictionary folderAttributes = new StringDictionary();
            // Builds the attribute set from the source folder's recursive node-group properties,
            // keyed by attribute name for attributes and by name otherwise, with the first value
            // winning. Unlike the element overload, there is no template-id, holder or leaf-path
            // check.
            foreach (IMetaData m in source.NodeGroup.RecursiveProperties)
            {
                string name = m.IsAttribute() ? m.AttributeName : m.Name;

                if (!folderAttributes.ContainsKey(name))
                    folderAttributes.Add(name, m.Value);
            }

            return Match(folder, folderAttributes, settings);
        }

        #endregion

        #region Virtual members

        public virtual IXmlElement XmlElement { get { return _element; } }
        public virtual ISchemaInfo SchemaInfo
        {
            get
            {
                // Built once from the schema name and version of XmlElement's document, then
                // cached.
                if (_schemaInfo == null)
                {
                    ISchema schema = XmlElement.Document.Schema;
                    _schemaInfo = new VELTATIA.TRS.Common.Region.Core.Base.Logic.SchemaInfo(schema.Name, schema.Version);
                }
                return _schemaInfo;
            }
        }

        public virtual string Name
        {
            get
            {
                if (_name == null) _name = _element.Name;
                return _name;
            }
        }

        public virtual Common.Data.Interface.Enums.FolderType Type
        {
            get
            {
                // checking for node extension
                return StringHelper.Equals(Name, @"node-extension", true, true, true) ? Common.Data.Interface.Enums.FolderType.NodeExtension : Common.Data.Interface.Enums.FolderType.Chapter;
            }
        }

        /// <summary>
        /// Uses the same lazy lookup as ParentFolder.
        /// </summary>
        public virtual VELTATIA.TRS.Common.Core.Interface.IFolderNode Parent
        {
            get { return ParentFolder; }
        }

        public virtual bool HasAttribute(string name)
        {
            return this.XmlElement.HasAttribute(name);
        }

        #endregion

        #region Private


        /// <summary>
        /// Link needs folder path and file name
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="folder"></param>
        /// <param name="targetDocumentType"></param>
        /// <param name="targetVersion"></param>
        /// <returns></returns>
        private IDmsRendition CreateFileObject(ILeafElement leaf, IDirectory folder, DocumentType targetDocumentType, NextVersion targetVersion)
        {
            // With a DMS folder, document, version and rendition records are built and saved;
            // without one, the already converted file is only linked.
            if (folder != null)
            {
                ContentTypeUtils utilsContent = new ContentTypeUtils();

                IDmsDocument document = CreateDmsDocumentInstance();
                // The document records the driver name and volume name of the target folder's
                // volume.
                document.Dms = folder.Volume.Driver.Name;
                document.Volume = folder.Volume.Name;

                string path = leaf.DmsFilePath.FullName;

                // Different from copy
                if (VELTATIA.TRS.Common.Win.IO.Path.IsPathRooted(path))
                    path = FileSystemUtil.Value.ConvertToNetworkPath(path);

                try
                {
                    // The version is created for the document, and the rendition for the version.
                    IDmsVersion version = CreateDmsVersionInstance(document);
                    IDmsRendition rendition = CreateDmsRenditionInstance(version);

                    // Skip mode copies nothing: the rendition only describes the target path built
                    // from the folder path and file name. Its content type comes from the volume
                    // by extension, and the version is labelled CURRENT.
                    if (SkipDmsOperation)
                    {
                        rendition.ContentType = utilsContent.ToString(folder.Volume.GetContentType(leaf.Extension));
                        rendition.IsPrimaryRendition = true;

                        IDirectoryPath folderPath = folder.Path;
                        IFilePath documentFullPath = folderPath.Combine(leaf.DmsFilePath.Name,
                            true,
                            targetDocumentType);
                        document.InitialID = documentFullPath.FullNameWithoutVolume;
                        document.ReferencePath = documentFullPath.FullName;
                        document.CreationDate = DateTime.Now;
                        version.VersionLabel = "CURRENT";

                        rendition.Save();

                        return rendition;
                    }

                    DmsFile dmsFile = null;
                    // If the source file does not exist in the DMS, an import warning is logged
                    // and null is returned.
                    if (FileService.Value.Exist(
                            leaf.Settings, leaf.DmsFilePath
                        )
                        )
                    {
                        VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile file = leaf.OpenDmsFile();


                        // Without a local copy, the file is copied inside the DMS to the target
                        // path. Content type and primary flag are taken from the copy, and the
                        // resulting file is looked up through a repository that is disposed right
                        // after.
                        if (!file.HasLocalCopy)
                        {
                            IDirectoryPath folderPath = folder.Path;
                            IFilePath documentFullPath = folderPath.Combine(leaf.DmsFilePath.Name,
                                true,
                                targetDocumentType);
                            DmsRendition copyRendition = file.CopyTo(documentFullPath, targetDocumentType, targetVersion);

                            rendition.ContentType = utilsContent.ToString(copyRendition.ContentType);
                            rendition.IsPrimaryRendition = copyRendition.IsPrimary;

                            using (IDmsMetaRepository dmsRepo = ServiceHelper.Value.GetDmsMetaRepository())
                            {
                                dmsFile = dmsRepo.RenditionGetFile(copyRendition);
                            }
                        }
                        else//As per new code document content will create a new document 
                        {
                            //Update an existing one
                            string name = file.Name;

                            // With a local copy, a new rendition is created in the target folder
                            // from a read stream of that copy, and the content type is looked up
                            // on the volume by file name.
                            using (IDmsMetaRepository dmsRepo = ServiceHelper.Value.GetDmsMetaRepository())
                            {
                                ContentType contentTypeRendition = dmsRepo.VolumeGetContentType(folder.Volume.Handle, leaf.DmsFilePath.Name);
                                DmsRendition copyRendition = null;
                                using (System.IO.FileStream fStream = file.LocalCopy.OpenRead())
                                {
                                    copyRendition = dmsRepo.FolderCreateRenditionWithStream(
                                        folder.Handle,
                                        fStream,
                                        name,
                                        targetDocumentType,
                                        targetVersion);

                                    // If no rendition comes back, dmsFile is null and the document
                                    // fields below are set to null, yet the rendition is still
                                    // saved.
                                    dmsFile = copyRendition == null ? null : dmsRepo.RenditionGetFile(copyRendition);
                                }

                                // The read stream is already closed here, so Purge below does not
                                // run while the local copy is open.
                                rendition.IsPrimaryRendition = copyRendition?.IsPrimary;
                                rendition.ContentType = utilsContent.ToString(contentTypeRendition);

                                //Made a local copy so we can purge. 
                                //This way we dont have to make a copy to somewhere first and then copy from there.
                                file.Purge(true);
                            }
                        }

                        // The document takes its id, first full name, creation time and name from
                        // the DMS file; the version takes its label and native object id.
                        document.InitialID = dmsFile?.InitialID;
                        document.ReferencePath = dmsFile?.FullNames[0];
                        document.CreationDate = dmsFile?.CreationTime;
                        document.Name = dmsFile?.Name;
                        version.VersionLabel = dmsFile?.VersionLabel;
                        version.VersionId = dmsFile?.NativeObjectID;
                        rendition.Save();

                        return rendition;
                    }
                    else
                    {
                        _settings.Logger.ImportWarning(
                            Submission
                            , "Warning.Import.File.NotExist.1",
                            leaf.DmsFilePath.FullName);
                    }
                }
                catch (Exception ex)
                {
                    // Any error is only logged, so the caller gets null and the leaf is stored
                    // without a rendition.
                    Log.Warn(string.Format("Error in creaing DMS file for \"{0}\".", leaf.DmsFilePath.FullName), ex);
                }
                return null;
            }
            else
            {
                try
                {
                    // Without a folder, the file is expected to be converted already. A missing
                    // file, or any error, logs an import warning and yields null.
                    VELTATIA.TRS.eCTD.Core.Interface.Dms.IFile dmsFile = leaf.OpenDmsFile();//Already converted
                    if (dmsFile != null)
                        return dmsFile.CreateLink();
                    else
                        _settings.Logger.ImportWarning(
                            Submission
                            , "Warning.Import.File.NotExist.1",
                            leaf.DmsFilePath.FullName);
                }
                catch (Exception ex)
                {
                    _settings.Logger.ImportWarning(
                          Submission
                          , "Warning.Import.File.NotExist.1",
                          leaf.DmsFilePath.FullName);
                    Log.Debug("Warning.Import.File.NotExist.1", ex);
                    
                }

                return null;
            }
        }

        #endregion
    }
}
