/*
 * Wraps one stored node group as an ELNEREN study record and keeps its in-memory state and the
 * database in step. Title and study ID live both in fields and as metadata rows on the node group.
 * Their setters write changed values back and record an audit entry when a study leaf is set. A
 * study ID change also rebuilds the hrefs of referenced leaves in the study leaf's folder.
 * Categories are child node groups carrying category, info type and value metadata, while document
 * contents are root-folder leaves that point at other leaves; factory methods create or load
 * instances, and derived classes supply the version-specific template.
 */
using System;
using System.Configuration;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;

using Unity;
using Unity.Lifetime;
using Unity;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.Common.ELNEREN.Base.Logic
{
    /// <summary>
    /// The factory delegates below are null until Unity's property injection, which runs after the
    /// empty constructor and before InitializeELNEREN.
    /// </summary>
    public abstract class Elneren : IdObject, IElneren
    {
        #region . private fields .

        /// <summary>
        /// Cached title and study ID. The NodeGroup setter and Db2Object load them from metadata
        /// without writing anything, while the public setters also persist them.
        /// </summary>
        private string title;
        private string studyId;
        /// <summary>
        /// Node group backing this object; it holds the group from InitializeELNEREN until
        /// NodeGroup is assigned.
        /// </summary>
        private INodeGroup _nodeGroup;
        /// <summary>
        /// Owning submission, taken from the node group whenever NodeGroup is set; it has no setter
        /// of its own.
        /// </summary>
        private ISubmission submission;
        /// <summary>
        /// Leaf representing the study; while it is null, the setters and category methods skip
        /// auditing and href rebuilding.
        /// </summary>
        private ILeafObject studyLeaf;

        #endregion

        #region . Resolver .

        /// <summary>
        /// Factory delegates resolved by Unity, each invoked at the point of use;
        /// ElnerenMetadataVariable() supplies the metadata variable names used throughout.
        /// </summary>
        [Dependency]
        public Func<IMetadataVariable> ElnerenMetadataVariable { get; set; }

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        [Dependency]
        public Func<INodeGroup> NodeGroupInstance { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }

        [Dependency]
        public Func<ILeafObject> CreateLeafObject { get; set; }

        [Dependency]
        public Func<LeafType, ILeafObject> CreateLeafObjectWith1Param { get; set; }

        [Dependency]
        public Func<IElneren> ElnerenInstance { get; set; }

        /// <summary>
        /// Builds a metadata entry from node group, variable name, value and sort order. Title uses
        /// 1, StudyID uses 2, and a category uses its group's sort order and the next two.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> GetMetadata { get; set; }

        [Dependency]
        public Func<IElnerenCategory> CategoryInstance { get; set; }
        
        #endregion

        #region . Constructor .

        [InjectionConstructor]
        public Elneren()
        {
        }

        #endregion

        #region . Property Injection Method .

        /// <summary>
        /// Unity calls this after injection, so NodeGroupInstance is available here; the group it
        /// yields is used until NodeGroup is assigned.
        /// </summary>
        [InjectionMethod]
        public void InitializeELNEREN()
        {
            _nodeGroup = NodeGroupInstance();
        }

        #endregion

        #region . Properties .

        /// <summary>
        /// Version of the concrete ELNEREN; null in this base unless a derived class overrides it;
        /// it is reported in the exception RepairELNEREN throws.
        /// </summary>
        public virtual string ElnerenVersion { get; }

        private bool setDefaultTitle = false;
        public string DefaultTitle
        {
            get
            {
                // For example, study ID "123" gives "ELNEREN-123".
                return String.Format("ELNEREN-{0}", this.StudyID);
            }
        }

        /// <summary>
        /// Plain flag with no side effects in this class.
        /// </summary>
        public bool IsDefaultTitleRequired
        {
            get
            {
                return setDefaultTitle;
            }
            set
            {
                setDefaultTitle = value;
            }
        }

        private bool setByPassNamingConvention = false;
        /// <summary>
        /// When true, a study ID change passes this to PrepareHref and keeps rebuilt reference
        /// hrefs' file names and case instead of formatting and lowercasing them.
        /// </summary>
        public bool IsByPassNamingConvention
        {
            get
            {
                return setByPassNamingConvention;
            }
            set
            {
                setByPassNamingConvention = value;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // The field changes first whatever follows; metadata is only touched when a node
                // group with properties exists. The NodeGroup setter later replaces this field
                // with the stored value, so the order of assignment matters.
                title = value;
                if (this._nodeGroup != null && this._nodeGroup.Properties != null)
                {
                    IMetaData mdTitle = ((MetaDataCollection)(_nodeGroup.Properties)).GetMetaData(ElnerenMetadataVariable().Title);
                    // No Title row yet: one is created with sort order 1, inserted, then added to
                    // the group's collection so later lookups find it instead of inserting again.
                    if (mdTitle == null)
                    {
                        mdTitle = GetMetadata(this.NodeGroup, ElnerenMetadataVariable().Title, title ?? string.Empty, 1);
                        mdTitle.InsertDb();

                        if (this.StudyLeaf != null) GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, "AuditTrail.Leaf.ElnerenModified.1", StudyID));
                        ((MetaDataCollection)(_nodeGroup.Properties)).Add(mdTitle);
                    }
                    else
                    {
                        // Only a real change writes and audits; the comparison is ordinal string
                        // equality, so null and an empty string count as different.
                        if (this.title != mdTitle.Value)
                        {
                            mdTitle.Value = this.title;
                            mdTitle.UpdateDb();
                            if (this.StudyLeaf != null) GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, "AuditTrail.Leaf.ElnerenModified.1", StudyID));
                        }
                    }
                }
            }
        }

        public string StudyID
        {
            get
            {
                return studyId;
            }
            set
            {
                studyId = value;

                if (this._nodeGroup != null && this._nodeGroup.Properties != null)
                {
                    IMetaData mdStudyId = ((MetaDataCollection)(_nodeGroup.Properties)).GetMetaData(ElnerenMetadataVariable().StudyId);
                    if (mdStudyId == null)
                    {
                        // Same pattern as Title with sort order 2; a new row stores an empty
                        // string for a null or empty ID, and this insert branch rebuilds no hrefs.
                        mdStudyId = GetMetadata(_nodeGroup, ElnerenMetadataVariable().StudyId, string.IsNullOrEmpty(this.studyId) ? string.Empty : this.studyId, 2);
                        mdStudyId.InsertDb();
                        if (this.StudyLeaf != null) GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, "AuditTrail.Leaf.ElnerenModified.1", StudyID));
                        ((MetaDataCollection)(_nodeGroup.Properties)).Add(mdStudyId);
                    }
                    else
                    {
                        // A changed study ID moves the study's content, but only when a study leaf
                        // is set. The study leaf's href is recomputed first because
                        // ResolveFolderMapping below derives folders from it.
                        if (this.studyId != mdStudyId.Value)
                        {
                            mdStudyId.Value = this.studyId;
                            mdStudyId.UpdateDb();

                            if (this.StudyLeaf != null)
                            {
                                StudyLeaf.PrepareHref(string.Empty, IsByPassNamingConvention);
                                StudyLeaf.HRef = StudyLeaf.xlinkHref;
                                StudyLeaf.UpdateDb();

                                var auditKey = "AuditTrail.Leaf.ElnerenModified.1";
                                // Placeholder study leaves use a separate audit key; the audit
                                // records the new ID.
                                if (this.StudyLeaf.LeafType == LeafType.Placeholder)
                                {
                                    auditKey = "AuditTrail.PlaceholderLeaf.ElnerenModified.1";
                                }
                                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, auditKey, StudyID));

                                // Each content leaf whose reference leaf sits in the same folder
                                // as the study leaf gets that reference leaf's href rebuilt; all
                                // other leaves are left unchanged.
                                foreach (ILeafObject leaf in NodeGroup.RootFolder.GetLeafNodes())
                                {
                                    ILeafObject refLeaf = leaf.ReferenceLeaf;
                                    if (refLeaf == null) continue;
                                    if (refLeaf.ParentFolder != StudyLeaf.ParentFolder) continue;

                                    string recrHref;

                                    // A fresh IElneren instance resolves the mapping, passing this
                                    // object as the ELNEREN, so the placeholders are filled from this
                                    // study's new ID and its updated study-leaf href.
                                    recrHref = ElnerenInstance().ResolveFolderMapping(this, leaf.FileTag, leaf.SiteId);

                                    string fileName = string.Empty;
                                    char[] delimiter = { '\\', '/' };

                                    // The file name is the last segment after either separator;
                                    // for example, "m5/study-a/crf/form.pdf" gives "form.pdf".
                                    string[] arHref = refLeaf.HRef.Split(delimiter);
                                    int lastIndexValues = arHref.Length - 1;

                                    if (lastIndexValues >= 0)
                                        fileName = arHref[lastIndexValues];

                                    // Unless bypassed, the name is passed through FormatTitle with
                                    // 64 and true before being joined.
                                    if (!IsByPassNamingConvention)
                                    {
                                        DmsDocumentHelper dmsDocumentHelper = new DmsDocumentHelper();
                                        fileName = dmsDocumentHelper.FormatTitle(fileName, 64, true);
                                    }
                                    // Path.Combine uses the platform separator, hence the replace
                                    // below. For example, folder "m5/study-b/crf" and "form.pdf"
                                    // give "m5/study-b/crf/form.pdf", lowercased unless bypassed.
                                    recrHref = System.IO.Path.Combine(recrHref, fileName);
                                    if (!IsByPassNamingConvention)
                                    {
                                        refLeaf.HRef = recrHref.ToLower().Replace('\\', '/');
                                    }
                                    else
                                    {
                                        refLeaf.HRef = recrHref.Replace('\\', '/');
                                    }
                                    refLeaf.UpdateDb();
                                    // The new href is stored first, then the reference leaf
                                    // updates the hrefs of leaves that reference it.
                                    refLeaf.UpdateHrefOfReferenceLeafs();
                                }                               
                            }
                        }
                    }
                }
                
            }
        }
        /// <summary>
        /// Must stay an ElnerenCategoryCollection; BuildCategory, AddCategory and RemoveCategory
        /// cast to it and throw InvalidCastException otherwise.
        /// </summary>
        private CollectionBase elnerenCategories = new ElnerenCategoryCollection();
        public CollectionBase ElnerenCategories
        {
            get
            {
                return elnerenCategories;
            }
            set
            {
                elnerenCategories = value;
            }
        }

        public INodeGroup NodeGroup
        {
            get
            {
                return _nodeGroup;
            }
            set
            {
                _nodeGroup = value;
                // The setter also takes the submission from the group and reloads title and study
                // ID straight into fields, so no metadata write or audit happens; a null value
                // throws when OwnerSubmission is read.
                submission = _nodeGroup.OwnerSubmission;
                if (_nodeGroup.Properties != null)
                {
                    // When Properties is null, the previous title and ID remain.
                    title = ((MetaDataCollection)(_nodeGroup.Properties)).GetMetaDataValue(ElnerenMetadataVariable().Title);
                    studyId = ((MetaDataCollection)(_nodeGroup.Properties)).GetMetaDataValue(ElnerenMetadataVariable().StudyId);
                }
            }
            
        }
        public ISubmission Submission
        {
            get
            {
                return submission;
            }
        }
        /// <summary>
        /// Both flags default to true; Db2Object resets them from the template, with CanHaveLeaf
        /// false unless the template says otherwise.
        /// </summary>
        private bool canHaveLeaf = true;
        public bool CanHaveLeaf
        {
            get
            {
                return canHaveLeaf;
            }
            set
            {
                canHaveLeaf = value;
            }
        }
        private bool canHaveLink = true;
        public bool CanHaveLink
        {
            get
            {
                return canHaveLink;
            }
            set
            {
                canHaveLink = value;
            }
        }
        /// <summary>
        /// Plain setter that GetElneren assigns after Db2Object; the study ID setter, categories
        /// and content removal use its ID for audit entries.
        /// </summary>
        public ILeafObject StudyLeaf
        {
            get { return studyLeaf; }
            set { studyLeaf = value; }
        }

        #endregion

        #region . Method .

        #region . ILeafObject .

        public ILeafObject CreateLeafObjectInstance()
        {
            return CreateLeafObject();
        }

        #endregion

        public override string ToString()
        {
            // For example, title "Study A", ID "123" and submission "0002" give "Study A (StudyID:
            // 123, Sequence: 0002)"; NodeGroup and its OwnerSubmission must be non-null.
            return this.Title + " (StudyID: " + this.StudyID + ", Sequence: " + this.NodeGroup.OwnerSubmission.Name + ")";
        }

        /// <summary>
        /// Loads state from a stored group in this order: fields, then NodeGroup, then template
        /// flags, then categories. BuildCategory appends without clearing, so a second call on the
        /// same object adds each category again; GetElneren calls it on a fresh instance.
        /// </summary>
        public void Db2Object(INodeGroup root)
        {
            this.title = ((MetaDataCollection)(root.Properties)).GetMetaDataValue(ElnerenMetadataVariable().Title);
            this.studyId = ((MetaDataCollection)(root.Properties)).GetMetaDataValue(ElnerenMetadataVariable().StudyId);
            this.NodeGroup = root;
            this.CanHaveLink = true;
            // Defaults used when the template omits the attributes: links allowed, leaves not.
            this.CanHaveLeaf = false;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(root.Template.TemplateXml);

            XmlNode xmlTemplateInfoNode = xmlDoc.SelectSingleNode(@"/ectdxpress-template/header/template-info");
            if (xmlTemplateInfoNode != null)
            {
                if (xmlTemplateInfoNode.Attributes["havelink"] != null)
                {
                    // The attribute text is parsed as an integer, so "0" gives false, any other
                    // number gives true, and non-numeric text throws FormatException.
                    this.CanHaveLink = Convert.ToBoolean(Convert.ToInt32(xmlTemplateInfoNode.Attributes["havelink"].InnerText));
                }
                if (xmlTemplateInfoNode.Attributes["haveleaf"] != null)
                {
                    this.CanHaveLeaf = Convert.ToBoolean(Convert.ToInt32(xmlTemplateInfoNode.Attributes["haveleaf"].InnerText));
                }
            }
            BuildCategory();
        }

        /// <summary>
        /// Scans direct child groups only; a child counts as a category when its template name
        /// equals the TemplateNodeId a category instance reports.
        /// </summary>
        private void BuildCategory()
        {
            foreach (INodeGroup ng in this._nodeGroup.NodeGroups)
            {
                // CategoryInstance is invoked for every child just to read TemplateNodeId, and
                // once more for each match to build the entry.
                if (ng.Template.Name != CategoryInstance().TemplateNodeId) continue;

                IElnerenCategory elnerenCategory = CategoryInstance();
                elnerenCategory.Name = ((MetaDataCollection)(ng.Properties)).GetMetaDataValue(ElnerenMetadataVariable().Category);
                elnerenCategory.InfoType = ((MetaDataCollection)(ng.Properties)).GetMetaDataValue(ElnerenMetadataVariable().InfoType);
                elnerenCategory.Value = ((MetaDataCollection)(ng.Properties)).GetMetaDataValue(ElnerenMetadataVariable().Value);
                elnerenCategory.NodeGroup = ng;

                ((ElnerenCategoryCollection)(elnerenCategories)).Add(elnerenCategory);
            }
        }

        /// <summary>
        /// Creates a category as a new child group with three metadata rows, stores it, audits, and
        /// adds it to both the child group list and the category collection. It always returns
        /// true; failures surface as exceptions.
        /// </summary>
        public bool AddCategory(string categoryName, string infoType, string categoryValue, IEctdTemplate template)
        {
            INodeGroup ng = NodeGroupInstance();

            ng.DataModel.NodeGroupKey = 0;
            ng.ParentGroup = this.NodeGroup;

            // For example, if LastSortOrder is 3, the group gets 4 and its category, info type and
            // value rows get 4, 5 and 6. Null arguments are stored as empty strings in metadata
            // but kept as null on the category object.
            double newElnerenCagegorySortOrder = ((ElnerenCategoryCollection)ElnerenCategories).LastSortOrder + 1;
            ng.DataModel.SortOrder = newElnerenCagegorySortOrder;

            ng.OwnerSubmission = submission;
            ng.Template = template;
            ng.DataModel.ParentTemplateNodeId = ng.Template.ParentTemplateNodeID;

            //category
            IMetaData catMeta = GetMetadata(ng, ElnerenMetadataVariable().Category, categoryName ?? string.Empty, (long)newElnerenCagegorySortOrder);
            ((MetaDataCollection)(ng.Properties)).Add(catMeta);

            //info type
            IMetaData infoTypeMeta = GetMetadata(ng, ElnerenMetadataVariable().InfoType, infoType ?? string.Empty, (long)(newElnerenCagegorySortOrder + 1));
            ((MetaDataCollection)(ng.Properties)).Add(infoTypeMeta);

            //value
            IMetaData valMeta = GetMetadata(ng, ElnerenMetadataVariable().Value, categoryValue ?? string.Empty, (long)(newElnerenCagegorySortOrder + 2));
            ((MetaDataCollection)(ng.Properties)).Add(valMeta);

            ng.InsertDb();
            if (this.StudyLeaf != null) GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, "AuditTrail.Leaf.ElnerenModified.1", StudyID));


            ((NodeGroupCollection)(this.NodeGroup.NodeGroups)).Add(ng);

            IElnerenCategory elnerenCategory = CategoryInstance();
            elnerenCategory.Name = categoryName;
            elnerenCategory.InfoType = infoType;
            elnerenCategory.Value = categoryValue;
            elnerenCategory.NodeGroup = ng;

            ((ElnerenCategoryCollection)ElnerenCategories).Add(elnerenCategory);

            return true;
        }

        /// <summary>
        /// Removes only the first category matching both name and value; info type is not compared.
        /// With no match, nothing is deleted or audited.
        /// </summary>
        public void RemoveCategory(string categoryName, string categoryValue)
        {
            ElnerenCategoryCollection scc = (ElnerenCategoryCollection)(elnerenCategories);
            foreach (IElnerenCategory sc in scc)
            {
                if ((sc.Name == categoryName) && (sc.Value == categoryValue))
                {
                    sc.NodeGroup.DeleteDb();
                    if (this.StudyLeaf != null) GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, "AuditTrail.Leaf.ElnerenModified.1", StudyID));
                    ((NodeGroupCollection)(_nodeGroup.NodeGroups)).Remove(sc.NodeGroup);
                    // Leaving the loop right after removal stops enumeration of a collection that
                    // has just changed, which would otherwise throw InvalidOperationException.
                    scc.Remove(sc);
                    break;
                }
            }
        }

        /// <summary>
        /// Adds a fresh copy of each source category through AddCategory, so each copy gets a new
        /// group, new rows, its own audit entry and a sort order after this object's last.
        /// </summary>
        public void CloneCategories(IElneren elneren, IEctdTemplate template)
        {
            foreach (IElnerenCategory elnerenCategory in elneren.ElnerenCategories)
            {
                this.AddCategory(elnerenCategory.Name, elnerenCategory.InfoType, elnerenCategory.Value, template);
            }
        }

        /// <summary>
        /// Shorthand that always syncs the referenced leaf's name.
        /// </summary>
        public ILeafObject AddDocContent(long referenceNodeKey, string contentTitle, string fileTagName, string siteID)
        {
            return this.AddDocContent(referenceNodeKey, contentTitle, fileTagName, siteID, true);
        }

        /// <summary>
        /// Adds a DocContent leaf that points at another leaf by key, appended to the root folder.
        /// </summary>
        public ILeafObject AddDocContent(long referenceNodeKey, string contentTitle, string fileTagName, string siteID, bool syncLeafName)
        {
            ILeafObject doc = CreateLeafObjectWith1Param(LeafType.DocContent);

            doc.Name = contentTitle;
            doc.LifeCycleOrigin = 0;
            doc.ParentFolder = _nodeGroup.RootFolder;
            doc.Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Add;
            // The next sort order is the highest existing one plus one, so 7 gives 8; when
            // GetLeafNodes doesn't return a LeafObjectCollection, the null result falls through to
            // 1.
            doc.SortOrder = (_nodeGroup.RootFolder.GetLeafNodes() as LeafObjectCollection)?.MaxSortOrder + 1 ?? 1;
            doc.ReferenceLeafNodeKey = referenceNodeKey;
            doc.FileTag = fileTagName;
            doc.SiteId = siteID;

            doc.InsertDb();
            // Audited asynchronously with name and study ID, whereas the other methods here audit
            // synchronously.
            GetServiceHelper().AuditTrailService.AuditAsync(new TrsHistory(doc.ID, 4, "AuditTrail.Leaf.AddedToElneren.2", doc.Name, this.StudyID));

            _nodeGroup.RootFolder.InsertLeaf(doc);
            // With syncLeafName, the referenced leaf is renamed to the content title.
            if (syncLeafName) doc.UpdateReferenceLeafName(contentTitle);      

            return doc;
        }

        /// <summary>
        /// Adds a regular leaf backed by a rendition rather than a reference. The rendition is
        /// inserted before the leaf, the file tag also becomes the description, and the referenced
        /// leaf name is always synced.
        /// </summary>
        public virtual ILeafObject AddDocContent(IDmsRendition dmsRendition, string contentTitle, string fileTagName, string siteID)
        {
            dmsRendition.InsertDb();

            ILeafObject doc = CreateLeafObjectWith1Param(LeafType.Leaf);

            doc.Name = contentTitle;
            doc.Description = fileTagName;
            doc.LifeCycleOrigin = 0;
            doc.ParentFolder = _nodeGroup.RootFolder;
            doc.Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Add;
            doc.SortOrder = (_nodeGroup.RootFolder.GetLeafNodes() as LeafObjectCollection)?.MaxSortOrder + 1 ?? 1;
            doc.DmsRendition = dmsRendition;
            doc.FileTag = fileTagName;
            doc.SiteId = siteID;

            doc.InsertDb();
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(doc.ID, 4, "AuditTrail.Leaf.Created"));

            _nodeGroup.RootFolder.InsertLeaf(doc);
            doc.UpdateReferenceLeafName(contentTitle);

            return doc;
        }

        /// <summary>
        /// Copies a DocContent leaf into this root folder, keeping its name, reference key, file
        /// tag and site; unlike AddDocContent, it does not rename the referenced leaf.
        /// </summary>
        public void CloneDocContent(ILeafObject dcLeaf)
        {
            ILeafObject doc = CreateLeafObjectWith1Param(LeafType.DocContent);            
            doc.Name = dcLeaf.Name;
            doc.LifeCycleOrigin = 0;
            doc.ParentFolder = this.NodeGroup.RootFolder;
            doc.Operation = VELTATIA.TRS.Common.Data.Interface.Enums.Operation.Add;
            doc.SortOrder = (_nodeGroup.RootFolder.GetLeafNodes() as LeafObjectCollection)?.MaxSortOrder + 1 ?? 1;
            doc.ReferenceLeafNodeKey = dcLeaf.ReferenceLeafNodeKey;
            doc.FileTag = dcLeaf.FileTag;
            doc.SiteId = dcLeaf.SiteId;

            doc.InsertDb();
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(doc.ID, 4, "AuditTrail.Leaf.AddedToElneren.2", doc.Name, this.StudyID));

            _nodeGroup.RootFolder.InsertLeaf(doc);
        }

        /// <summary>
        /// Renames the content leaf and its reference leaf together; ReferenceLeaf must not be null
        /// here.
        /// </summary>
        public void UpdateDocContent(ILeafObject leaf, string name, string fileTagName, string siteID)
        {
            leaf.Name = name;
            leaf.FileTag = fileTagName;
            leaf.SiteId = siteID;
            leaf.UpdateDb();
            leaf.ReferenceLeaf.Name = name;
            leaf.ReferenceLeaf.UpdateDb();
        }

        /// <summary>
        /// Detaches the leaf from its folder before deleting it. The audit entry goes against the
        /// study leaf, so StudyLeaf must be set.
        /// </summary>
        public void RemoveDocContent(ILeafObject leaf)
        {
            leaf.ParentFolder.RemoveLeaf(leaf);
            leaf.DeleteDb();
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(this.StudyLeaf.ID, 4, "AuditTrail.Leaf.RemovedFromElneren.2", leaf.Name, StudyID));
        }

        /// <summary>
        /// Removes only the first content leaf pointing at the given leaf and returns right after;
        /// with no match, nothing happens.
        /// </summary>
        public void RemoveDocContentByReferenceLeaf(ILeafObject referenceLeaf)
        {
            ArrayList leafCol = this.NodeGroup.RootFolder.GetLeafNodes();

            foreach (ILeafObject l in leafCol)
            {
                if (l.ReferenceLeafNodeKey == referenceLeaf.ID)
                {              
                    RemoveDocContent(l);
                    return;
                }
            }
        }

        /// <summary>
        /// Linear scan; true when any leaf in the root folder carries the given leaf's ID as its
        /// reference key.
        /// </summary>
        public bool HasDocContent(ILeafObject referenceLeaf)
        {
            ArrayList leafCol = this.NodeGroup.RootFolder.GetLeafNodes();

            foreach (ILeafObject l in leafCol)
            {
                if (l.ReferenceLeafNodeKey == referenceLeaf.ID)
                {
                    return true;
                }
            }
            return false;
        }   

        /// <summary>
        /// Builds a new ELNEREN under the parent folder: a node group with sort order 1 and the
        /// matching template, its folder tree and root folder, then a fresh instance bound to it.
        /// This instance's own state is left unchanged.
        /// </summary>
        public IElneren CreateElneren(IFolderObject parent, string templateVersion)
        {
            IElneren elneren = ElnerenInstance();
            INodeGroup ng = NodeGroupInstance();

            ng.DataModel.NodeGroupKey = 0;
            ng.ParentGroup = parent.NodeGroup;
            ng.OwnerSubmission = parent.NodeGroup.OwnerSubmission;
            ng.DataModel.ParentTemplateNodeId = parent.TemplateNodeID;
            ng.DataModel.SortOrder = 1;

            // The first template matching type "ELNEREN" and the given version is used. If none
            // matches, a TrsException is thrown before anything is stored.
            IEctdTemplate t = CreateEctdTemplate().GetEctdTemplates("ELNEREN", templateVersion, string.Empty).FirstOrDefault();
            if (t == null)
            {
                TrsException tex = new TrsException("Template not found.");
                tex.AddArgument("Template Type", "ELNEREN");
                tex.AddArgument("Template Version", templateVersion);
                throw tex;
            }

            ng.Template = t;

            ng.InsertDb();
            ng.BuildFolderTree();
            ng.RootFolder.Module = parent.Module;

            // The submission key is copied to the root folder, before the folder is stored, only
            // when the group has one.
            if (ng.DataModel?.SubmissionKey != null)
            {
                ng.RootFolder.DataModel.SubmissionKey = Convert.ToInt64(ng.DataModel.SubmissionKey);
            }
            ng.RootFolder.InsertDb();

            ((NodeGroupCollection)(ng.ParentGroup.NodeGroups)).Add(ng);

            // The NodeGroup setter reads title and ID from the new group's metadata; ID takes the
            // key read back after InsertDb.
            elneren.NodeGroup = ng;
            elneren.ID = ng.DataModel.NodeGroupKey;

            return elneren;
        }

        /// <summary>
        /// Variant that places the group at a given sort order and carries over the copied
        /// ELNEREN's metadata. It also returns the new group key and the root folder ID through out
        /// parameters.
        /// </summary>
        public IElneren CreateElneren(IFolderObject parent, string templateVersion, IElneren copyElneren, out long elnerenNodeGroupKey, out long folderNodeKey, double sortOrder = -1)
        {
            IElneren elneren = ElnerenInstance();
            INodeGroup ng = NodeGroupInstance();

            ng.DataModel.NodeGroupKey = 0;
            ng.ParentGroup = parent.NodeGroup;
            ng.OwnerSubmission = parent.NodeGroup.OwnerSubmission;
            ng.DataModel.ParentTemplateNodeId = parent.TemplateNodeID;
            // -1 means append: a last child sort order of 2 gives 3. Any other value, including 0,
            // is used as given.
            ng.DataModel.SortOrder = sortOrder != -1 ? sortOrder : ng.ParentGroup.LastChildSortOrder + 1;

            IEctdTemplate t = CreateEctdTemplate().GetEctdTemplates("ELNEREN", templateVersion, string.Empty).FirstOrDefault();
            if (t == null)
            {
                TrsException tex = new TrsException("Template not found.");
                tex.AddArgument("Template Type", "ELNEREN");
                tex.AddArgument("Template Version", templateVersion);
                throw tex;
            }

            ng.Template = t;

            // The copied ELNEREN's metadata objects are added to the new group, not duplicated, before
            // the insert.
            foreach (IMetaData md in copyElneren.NodeGroup.Properties)
            {
                ((MetaDataCollection)(ng.Properties)).Add(md);
            }

            ng.InsertDb();
            ng.BuildFolderTree();
            ng.RootFolder.Module = parent.Module;

            ng.RootFolder.InsertDb();

            ((NodeGroupCollection)(ng.ParentGroup.NodeGroups)).Add(ng);

            elneren.NodeGroup = ng;
            elneren.ID = ng.DataModel.NodeGroupKey;

            elnerenNodeGroupKey = elneren.ID;
            folderNodeKey = ng.RootFolder.ID;

            return elneren;
        }

        /// <summary>
        /// Finds the ELNEREN group for a study leaf among the child groups of its folder's group,
        /// matching on the leaf's node group key, then loads a fresh instance from that group.
        /// </summary>
        public IElneren GetElneren(ILeafObject leaf)
        {
            INodeGroup root = null;
            foreach (INodeGroup ng in leaf.ParentFolder.NodeGroup.NodeGroups)
            {
                if (ng.DataModel.NodeGroupKey == leaf.NodeGroupKey)
                {
                    root = ng;
                    break;
                }
            }

            // A leaf whose node group is missing either gets a rebuilt one or causes a failure.
            // Repair happens only when the app setting "Elneren.RepairElneren" exists and parses as true.
            // A value that isn't a boolean throws a FormatException.
            if (root == null)
            {
                if (ConfigurationManager.AppSettings["Elneren.RepairElneren"] != null)
                {
                    if (Convert.ToBoolean(ConfigurationManager.AppSettings.Get("Elneren.RepairElneren")))
                    {
                        root = RepairELNEREN(leaf);
                    }
                    else
                        throw new Exception("Elneren may be corrupted");
                }
                else
                    throw new Exception("Elneren may be corrupted");
            }

            // The result carries the leaf as its study leaf and takes its module, so later hrefs
            // and audits refer to that leaf.
            IElneren elneren = ElnerenInstance();
            elneren.Db2Object( root );
            elneren.StudyLeaf = leaf;
            elneren.NodeGroup.RootFolder.Module = leaf.Module;

            return elneren;
        }
        
        /// <summary>
        /// The three StudyIDExists overloads ask the repository how many leaves use this study ID
        /// within a folder, application or submission; any count above zero returns true.
        /// </summary>
        public bool StudyIDExists(IFolderObject targetFolder, string studyID)
        {
            return GetDBLeafNodeRepository().CountLeafsbyStudyandFolder(studyID, targetFolder.ID) > 0;
        }
        public bool StudyIDExists(IEctdApplication app, string studyID)
        {
            return GetDBLeafNodeRepository().CountLeafsbyStudyandApplication(studyID, app.ID) > 0;
        }
        public bool StudyIDExists(ISubmission sub, string studyID)
        {
            return GetDBLeafNodeRepository().CountLeafsbyStudyandSubmission(studyID, sub.ID) > 0;
        }

        /// <summary>
        /// Creates a replacement group with the version-specific template, links the leaf to it and
        /// stores the leaf, then returns the matching group from the parent's collection.
        /// </summary>
        private INodeGroup RepairELNEREN(ILeafObject leaf)
        {
            IFolderObject parent = leaf.ParentFolder;
            INodeGroup ng = NodeGroupInstance();

            ng.DataModel.NodeGroupKey = 0;
            ng.ParentGroup = parent.NodeGroup;
            ng.OwnerSubmission = parent.NodeGroup.OwnerSubmission;
            ng.DataModel.ParentTemplateNodeId = parent.TemplateNodeID;
            // The group is appended after the parent's last child, so 5 gives 6.
            ng.DataModel.SortOrder = ng.ParentGroup.LastChildSortOrder + 1;

            // GetElnerenTemplate throws unless a derived class overrides it, so repair depends on the
            // concrete ELNEREN version.
            IEctdTemplate t = GetElnerenTemplate();
            if (t == null)
            {
                TrsException tex = new TrsException("Template not found.");
                tex.AddArgument("Template Type", "ELNEREN");
                tex.AddArgument("Template Version", this.ElnerenVersion);
                throw tex;
            }

            ng.Template = t;

            ng.InsertDb();
            ng.BuildFolderTree();
            ng.RootFolder.Module = parent.Module;

            ng.RootFolder.InsertDb();

            ((NodeGroupCollection)(ng.ParentGroup.NodeGroups)).Add(ng);

            // The leaf is updated only after the group and its root folder are stored, so its key
            // refers to a stored group.
            leaf.NodeGroupKey = ng.DataModel.NodeGroupKey;
            leaf.UpdateDb();

            // Override the ELNEREN NodeGroup from the Db
            INodeGroup root = null;
            foreach (INodeGroup nodeGroup in leaf.ParentFolder.NodeGroup.NodeGroups)
            {
                if (nodeGroup.DataModel.NodeGroupKey == leaf.NodeGroupKey)
                {
                    root = nodeGroup;
                    break;
                }
            }

            return root;
        }

        /// <summary>
        /// Computes the folder for a content leaf of the given file tag, from the "ELNEREN Folder
        /// Mapping" config entry for that tag, or from the study leaf's folder when there is none.
        /// The study leaf's href must contain '/'.
        /// </summary>
        public string ResolveFolderMapping(IElneren elneren, string fileTag, string siteID)
        {
            string folder = "";
            IConfig config = null;
            if (GetConfigService().ConfigExists("ELNEREN Folder Mapping", fileTag))
            {
                config = GetConfigService().GetConfig("ELNEREN Folder Mapping", fileTag);
                folder = config.StringValue;
                string path = (elneren.StudyLeaf).HRef;
                path = path.Substring(0, path.LastIndexOf("/"));
                // The template is uppercased before replacement, so placeholders match in any
                // case, and substituted values keep their case until the final lowercase. For
                // example, "${studypath}/crf" with study href "m5/study-a/stf.xml" becomes
                // "m5/study-a/crf".
                folder = folder.ToUpper();
                folder = folder.Replace("${MODULE}", elneren.StudyLeaf.Module.ToString().ToLower());
                folder = folder.Replace("${STUDYPATH}", path);
                folder = folder.Replace("${STUDYID}", elneren.StudyID);
                // Only case report forms and subject profiles get a site subfolder, and only for a
                // non-empty site ID.
                if (fileTag == "case-report-forms" || fileTag == "subject-profiles")
                {
                    if (siteID != "")
                        folder = System.IO.Path.Combine( folder, siteID);
                }
                folder = folder.ToLower();
            }
            else
            {
                // Without a mapping, the folder is the study leaf's own folder and no lowercasing
                // is applied.
                folder = (elneren.StudyLeaf).HRef;
                folder = folder.Substring(0, folder.LastIndexOf("/"));
                if (fileTag == "case-report-forms" || fileTag == "subject-profiles")
                {
                    if (siteID != "")
                        folder = System.IO.Path.Combine(folder, siteID);
                }
            }

            // In case the StudyID contains invalid characters
            folder = CreateLeafObject().ReplaceInvalidCharacters(folder);

            return folder;
        }
        #endregion

        #region . Invalid Document Content Methods .

        /// <summary>
        /// Lists DocContent leaves whose referenced leaf no longer resolves; without a group or
        /// root folder, the array is empty.
        /// </summary>
        public ILeafObject[] InvalidDocContents
        {
            get
            {
                ArrayList leafNodes = this.NodeGroup?.RootFolder?.GetLeafNodes();
                ArrayList invalidDocContent = new ArrayList();
                if (leafNodes != null)
                {
                    foreach (ILeafObject leafNode in leafNodes)
                    {
                        if (leafNode.LeafType != LeafType.DocContent) continue;
                        if (leafNode.ReferenceLeaf == null) invalidDocContent.Add(leafNode);
                    }
                }
                // ToArray with typeof(LeafObject) needs every collected item to be a LeafObject,
                // or it throws InvalidCastException.
                LeafObject[] objReturn = (LeafObject[])invalidDocContent.ToArray(typeof(LeafObject));
                return objReturn;
            }
        }

        #endregion

        /// <summary>
        /// Derived classes override this to return the template for their version; this base
        /// throws.
        /// </summary>
        public virtual IEctdTemplate GetElnerenTemplate()
        {
            throw new System.NotImplementedException();
        }
        /// <summary>
        /// Same contract, keyed by a parent template node ID; this base throws.
        /// </summary>
        public virtual IEctdTemplate GetElnerenTemplateByParentTemplateNode(string parentTemplateNodeId)
        {
            throw new System.NotImplementedException();
        }
    }

}
