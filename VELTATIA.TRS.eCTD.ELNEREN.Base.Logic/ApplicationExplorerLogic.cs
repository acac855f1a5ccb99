using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic;
using VELTATIA.TRS.Common.ELNEREN.Base.Logic.Helper;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using log4net;
using LogManager = log4net.LogManager;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;
using Unity;

namespace VELTATIA.TRS.eCTD.ELNEREN.Base.Logic
{
    /// <summary>
    /// Provides methods help to dragging and dropping of leaf in the Application explorer.
    /// </summary>
    public abstract class ApplicationExplorerLogic
    {
        #region Protected Member Variables

        /// <summary>
        /// These caches are filled on first use from the injected factories below. A factory that
        /// returns null is called again on the next access.
        /// </summary>
        private FrameworkCommon _elnerenFrameworkCommon;
        private IElneren _elnerenLogic;
        private IStudyFile _studyFile;
        private ILeafObject _leafObjectLogic;
        private IMapping _mapping;

        #endregion [Protected Member Variables]

        #region Public Properties

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }


        [Dependency]
        public Func<ElnerenUtility> GetElnerenUtility { get; set; }

        /// <summary>
        /// Gets the elneren category instance.
        /// </summary>
        /// <value></value>
        [Dependency]
        public Func<IElnerenCategory> GetElnerenCategory { get; set; }

        [Dependency]
        public Func<FrameworkCommon> GetElnerenFrameworkCommon { get; set; }

        /// <summary>
        /// Gets the Elneren Framework Common.
        /// </summary>
        /// <value></value>
        public FrameworkCommon ElnerenFrameworkCommonLogic {
            get {
                // Returns null while GetElnerenFrameworkCommon has not been injected. Callers must
                // allow for that.
                if (_elnerenFrameworkCommon == null && GetElnerenFrameworkCommon != null) {
                    _elnerenFrameworkCommon = GetElnerenFrameworkCommon();
                }                    
                return _elnerenFrameworkCommon;
            }
        }

        [Dependency]
        public Func<IElneren> GetElnerenLogic { get; set; }

        /// <summary>
        /// StudyFileLogic, LeafObjectLogic and MappingLogic follow the same lazy pattern. Each
        /// returns null if its factory was never injected.
        /// </summary>
        protected IElneren ElnerenLogic {
            get {
                if (_elnerenLogic == null && GetElnerenLogic != null) {
                    _elnerenLogic = GetElnerenLogic();
                }
                return _elnerenLogic;
            }
        }

        [Dependency]
        public Func<IStudyFile> StudyFileInstance { get; set; }

        protected IStudyFile StudyFileLogic {
            get {
                if (_studyFile == null && StudyFileInstance != null) {
                    _studyFile = StudyFileInstance();
                }
                return _studyFile;
            }
        }

        [Dependency]
        public Func<ILeafObject> CreateStudyLeaf { get; set; }

        public ILeafObject LeafObjectLogic {
            get {
                if (_leafObjectLogic == null && CreateStudyLeaf != null) {
                    _leafObjectLogic = CreateStudyLeaf();
                }
                return _leafObjectLogic;
            }
        }

        [Dependency]
        public Func<IMapping> GetMapping { get; set; }

        public IMapping MappingLogic {
            get {
                if (_mapping == null && GetMapping != null) {
                    _mapping = GetMapping();
                }
                return _mapping;
            }
        }
        #endregion [Public Properties]

        #region Public virtual methods

        /// <summary>
        /// Gets the Study File Object.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="selectedSubmission">The selected Submission.</param>
        /// <returns></returns>
        public virtual IStudyFile GetStudyFile(string fileName, ISubmission selectedSubmission)
        {
            // Requires a non-null submission and a resolvable StudyFileLogic. The CRF test runs
            // before the SP test, so a name that matches both is built as CRF.
            IStudyFile file = null;
            string elnerenSeperator = StudyFileLogic.ElnerenSeperator;
            string region = selectedSubmission.Region;
            if (StudyFileLogic.IsCRFFile(fileName))
            {
               file =  StudyFileLogic.CreateStudyFile(fileName, StudyFileFormat.CRF, region);
            }
            else if (StudyFileLogic.IsSPFile(fileName))
            {
               file =  StudyFileLogic.CreateStudyFile(fileName, StudyFileFormat.SP, region);
            }
            else
            {
               file = StudyFileLogic.CreateStudyFile(fileName, StudyFileFormat.Normal, region);
            }
            // The description comes from the file name alone, so no DMS file is attached. The
            // region is always the submission's region.
            file.DmsFile = null;
            file.RegionName = region;
            return file;
        }

        /// <summary>
        /// Returns the mapped href of a study-tagged leaf, or an empty string if no mapping leaf in
        /// the folder references it. The break leaves only the inner loop, so a later ELNEREN leaf that
        /// also matches overwrites the result.
        /// </summary>
        public virtual string GetXlinkHrefForStudyLeaf(ILeafObject leaf, IFolderObject targetFolder)
        {
            string retString = string.Empty;
            foreach (ILeafObject mapLeaf in targetFolder.GetLeafNodes())
            {
                if (mapLeaf.LeafType == LeafType.MappingDtd || mapLeaf.LeafType == LeafType.ElnerenDtd)
                {
                    IElneren elneren = GetElneren(mapLeaf);
                    foreach (ILeafObject mappingLeaf in elneren.NodeGroup.RootFolder.GetLeafNodes())
                    {
                        //Skip auto generated leaves
                        if (mappingLeaf.ReferenceLeaf == null) { continue; }
                        // The match on LeafID decides which mapping leaf's file tag and site ID
                        // set the folder.
                        if (!StringHelper.Equals(leaf.LeafID, mappingLeaf.ReferenceLeaf.LeafID, true, true, true))
                        {
                            continue;
                        }
                        string fileExtension = string.Empty;
                        if (leaf.FileObject == null)
                        {
                            fileExtension = Path.GetFileName(leaf.HRef);
                        }
                        else
                        {
                            fileExtension = leaf.FileObject.Name;
                        }
                        retString = ElnerenLogic.ResolveFolderMapping(elneren, mappingLeaf.FileTag, mappingLeaf.SiteId);
                        // The file name is always taken from HRef. For example, a mapped folder
                        // "study1\reports" and HRef "x\Doc.pdf" give "study1\reports\Doc.pdf".
                        retString = Path.Combine(retString, Path.GetFileName(leaf.HRef));
                        // convert the url as per the case
                        if (leaf.EnableIchNamingCheck)
                            retString = retString.ToLower().Replace('\\', '/');
                        break;
                    }
                }
            }
            return retString;
        }

        /// <summary>
        /// Leafs the already referenced.
        /// </summary>
        /// <param name="draggedLeaf">The dragged leaf.</param>
        /// <param name="elneren">The elneren.</param>
        /// <returns></returns>
        public virtual bool LeafAlreadyReferenced(ILeafObject draggedLeaf, IElneren elneren)
        {
            // Returns true when the dragged leaf's relative folder path contains the StudyID of
            // another ELNEREN in the same parent folder. An ELNEREN with the same StudyID as the given elneren
            // is skipped.
            IElneren leafElneren = null;
            ILeafObject mappingLeaf = null;
            foreach (INodeObject node in draggedLeaf.ParentFolder.GetSortedChildren(true, draggedLeaf.Submission))
            {
                if (node is ILeafObject)
                {
                    mappingLeaf = node as ILeafObject;
                    if (mappingLeaf.LeafType == LeafType.MappingDtd || mappingLeaf.LeafType == LeafType.ElnerenDtd)
                    {
                        leafElneren = ElnerenLogic.GetElneren(mappingLeaf);
                        if (StringHelper.Equals(elneren.StudyID, leafElneren.StudyID, true, true, true))
                        {
                            continue;
                        }

                        // Removes the parent folder path, then the file name, so a study ID inside
                        // the file name does not count. For example, parent "m5/" and HRef
                        // "m5/s1/a.pdf" give "s1/a.pdf", then "s1/".
                        string hRef = draggedLeaf.HRef.Replace(draggedLeaf.ParentFolder.LeafPath, string.Empty);
                        hRef = hRef.Replace(Path.GetFileName(hRef), string.Empty);
                        // IndexOf(string) is case-sensitive and culture-sensitive, so the StudyID
                        // must appear with matching case.
                        if (hRef.IndexOf(leafElneren.StudyID) != -1)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Leafs the already referenced.
        /// </summary>
        /// <param name="draggedLeaf">The dragged leaf.</param>
        /// <returns></returns>
        public virtual bool LeafAlreadyReferenced(ILeafObject draggedLeaf)
        {
            // Same check as the overload above, but no study is excluded. An ELNEREN whose ID appears
            // in the path always counts.
            IElneren leafElneren = null;
            ILeafObject mappingLeaf = null;
            foreach (INodeObject node in draggedLeaf.ParentFolder.GetSortedChildren(true, draggedLeaf.Submission))
            {
                if (node is ILeafObject)
                {
                    mappingLeaf = node as ILeafObject;
                    if (mappingLeaf.LeafType == LeafType.MappingDtd || mappingLeaf.LeafType == LeafType.ElnerenDtd)
                    {
                        leafElneren = ElnerenLogic.GetElneren(mappingLeaf);
                        string hRef = draggedLeaf.HRef.Replace(draggedLeaf.ParentFolder.LeafPath, string.Empty);
                        hRef = hRef.Replace(Path.GetFileName(hRef), string.Empty);
                        if (hRef.IndexOf(leafElneren.StudyID) != -1)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
           
        }

        /// <summary>
        /// Gets the invalid categories.
        /// </summary>
        /// <param name="elnerenCtgCol"></param>
        /// <param name="leafPath"></param>
        /// <returns></returns>
        protected string GetInvalidCategories(ElnerenCategoryCollection elnerenCtgCol, string leafPath)
        {
            // Each category name is validated once, even if it repeats. ArrayList.Contains uses
            // case-sensitive string equality here.
            ArrayList spDefinedCat = new ArrayList();
            StringBuilder invalidCatStr = new StringBuilder();
            foreach (ElnerenCategory elnerenCat in elnerenCtgCol)
            {
                if (!spDefinedCat.Contains(elnerenCat.Name))
                {
                    spDefinedCat.Add(elnerenCat.Name);
                    if (!GetElnerenUtility().IsValidCategory(elnerenCat.Name, leafPath))
                    {
                        invalidCatStr.Append(elnerenCat.Name);
                        invalidCatStr.Append(",");
                    }
                }
            }
            // Gives a comma-separated list with no trailing comma, or an empty string when all are
            // valid. For example, categories A, B, A with only B invalid give "B".
            return invalidCatStr.ToString().TrimEnd(',');
        }

        /// <summary>
        /// Check for Elneren category validation.
        /// </summary>
        /// <param name="sourceLeaf"></param>
        /// <param name="targetFolderPath"></param>
        /// <param name="invalidCategories"></param>
        /// <returns></returns>
        public virtual bool AreElnerenCategoriesInValid(ILeafObject sourceLeaf, string targetFolderPath, out string invalidCategories)
        {
            // ElnerenCategories must be a ElnerenCategoryCollection. Otherwise the as cast passes null and
            // the loop in GetInvalidCategories throws.
            IElneren elneren = ElnerenLogic.GetElneren(sourceLeaf);
            invalidCategories = GetInvalidCategories(elneren.ElnerenCategories as ElnerenCategoryCollection, targetFolderPath);
            // True means at least one category is not allowed in the target folder. The names are
            // returned in invalidCategories.
            if (!StringHelper.IsNullOrEmpty(invalidCategories, true))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// With the flag set, the title is the prefix plus the StudyID. For example, StudyID "123"
        /// gives "ELNEREN-123".
        /// </summary>
        public string GetDefaultElnerenTitle(ref IElneren elneren, bool setDefaultElnerenName)
        {
            string elnerenTitle = string.Empty;
            if (setDefaultElnerenName)
                elnerenTitle = DEFAULTSTFNAME + elneren.StudyID;
            else
                elnerenTitle = elneren.Title;

            return elnerenTitle;
        }

        /// <summary>
        /// Gets the ELNEREN object from leaf
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        public virtual IElneren GetElneren(ILeafObject leaf)
        {
            return ElnerenLogic.GetElneren(leaf);
        }

        /// <summary>
        /// Creates the elneren.
        /// </summary>
        /// <param name="studyId">The study id.</param>
        /// <param name="studyTitle">The study title.</param>
        /// <returns></returns>
        public virtual IElneren CreateElneren(IFolderObject folder,string studyId, string studyTitle,bool isByPassNamingConvention = false)
        {
            return null;
        }

        /// <summary>
        /// The template ELNEREN categories are created from.
        /// </summary>
        public virtual IEctdTemplate GetElnerenCategoryTemplate()
        {
            return ElnerenLogic.GetElnerenTemplateByParentTemplateNode(GetElnerenCategory().TemplateNodeId);
        }

        /// <summary>
        /// The ELNEREN a study leaf belongs to once it moves into the target folder: the ELNEREN of
        /// the same study already there, or else a copy of the leaf's ELNEREN made in that folder.
        /// </summary>
        public virtual IElneren GetUpdatedElneren(ILeafObject leaf, IFolderObject targetFolder)
        {
            IElneren elneren = GetElneren(leaf);
            foreach (ILeafObject folderLeaf in targetFolder.GetLeafNodes())
            {
                if (folderLeaf.LeafType != LeafType.MappingDtd && folderLeaf.LeafType != LeafType.ElnerenDtd)
                {
                    continue;
                }
                IElneren existing = GetElneren(folderLeaf);
                if (existing != null && StringHelper.Equals(existing.StudyID, elneren.StudyID, true, true, true))
                {
                    return existing;
                }
            }

            long elnerenNodeGroupKey;
            long folderNodeKey;
            return ElnerenLogic.CreateElneren(targetFolder, elneren.ElnerenVersion, elneren, out elnerenNodeGroupKey, out folderNodeKey);
        }

        /// <summary>
        /// Gives the ELNEREN the categories of the one it now appends to: categories the other has
        /// not are removed, the ones it lacks are added.
        /// </summary>
        public virtual void UpdateElnerenCategories(IElneren elneren, IElneren appendedTo)
        {
            var target = appendedTo.ElnerenCategories.Cast<IElnerenCategory>().ToList();
            var current = elneren.ElnerenCategories.Cast<IElnerenCategory>().ToList();
            foreach (var category in current.Where(c => !target.Any(t => t.Name == c.Name && t.Value == c.Value)))
            {
                elneren.RemoveCategory(category.Name, category.Value);
            }

            var template = GetElnerenCategoryTemplate();
            foreach (var category in target.Where(t => !current.Any(c => c.Name == t.Name && c.Value == t.Value)))
            {
                elneren.AddCategory(category.Name, category.InfoType, category.Value, template);
            }
        }

        /// <summary>
        /// Resolves the folder mapping from Map file.
        /// </summary>
        /// <param name="elneren">The ELNEREN</param>
        /// <param name="fileTag">The file tag.</param>
        /// <param name="siteID">The site ID.</param>
        /// <returns></returns>
        public virtual string ResolveFolderMapping(IElneren elneren, string fileTag, string siteID)
        {
            return ElnerenLogic.ResolveFolderMapping(elneren, fileTag, siteID);
        }

        /// <summary>
        /// Gets the ELNEREN description by file tag value.
        /// </summary>
        /// <param name="fileTagValue">The file tag value.</param>
        /// <returns></returns>
        public virtual string GetFileTagDescription(string fileTagValue)
        {
            return GetElnerenUtility().GetFileTagDescription(fileTagValue);
        }

        /// <summary>
        /// True only for an existing mapping or ELNEREN DTD leaf, when an ELNEREN is required and the
        /// submission grants the edit privilege for the leaf's module.
        /// </summary>
        public virtual bool IsTargetLeafValidToAssignFileTag(ILeafObject leaf, bool isELNERENRequired)
        {
            if (!isELNERENRequired ||
                leaf == null ||
                leaf.LeafNodeStatus != LeafStatus.Normal)
            {
                return false;
            }
            if (leaf.LeafType == LeafType.MappingDtd ||
                leaf.LeafType == LeafType.ElnerenDtd)
            {
                bool isPrivilege = false;
                // Modules other than CE and PA fall back to the template edit privilege.
                AccessPrivileges accessPrivileges = AccessPrivileges.EditElnerenTemplate;
                switch (leaf.Module)
                {
                    case Modules.CE:
                        accessPrivileges = AccessPrivileges.EditElnerenTemplate;
                        break;
                    case Modules.PA:
                        accessPrivileges = AccessPrivileges.EditElnerenPortfolio;
                        break;
                }
                isPrivilege = leaf.Submission.Privileges.GetPrivilege(accessPrivileges);
                if (!isPrivilege)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether [is file exists in folder] [the specified selected submission].
        /// </summary>
        /// <param name="selectedSubmission">The selected submission.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <returns></returns>
        public virtual bool FileExistsInFolder(IFolderObject targetFolder, ISubmission selectedSubmission, ArrayList xlinkHrefs, string fileName)
        {
            IFolderObject parentFolder = null;
            if (targetFolder.FolderType == FolderType.ELNEREN)
            {
                parentFolder = targetFolder.ParentFolder;
            }
            else
            {
                parentFolder = targetFolder;
            }
            IStudyFile studyFileTag = GetStudyFile(fileName, selectedSubmission);
            // A file with no study ID is looked up directly under the target folder. For example,
            // "M5\Folder" and "Doc.PDF" give "m5/folder/doc.pdf". xlinkHrefs must hold entries in
            // this lower-case, forward-slash form, because Contains is an exact match.
            if (StringHelper.IsNullOrEmpty(studyFileTag.StudyID, true))
            {
                string hrefToChk = Path.Combine(targetFolder.LeafPath, fileName);
                hrefToChk = hrefToChk.ToLower().Replace('\\', '/');
                if (xlinkHrefs.Contains(hrefToChk))
                    return true;
            }
            else
            {
                // A study-tagged file is checked only against ELNEREN leaves with the same StudyID.
                // Its path comes from the folder mapping for its file tag and site ID.
                foreach (ILeafObject leaf in parentFolder.GetLeafNodes())
                {
                    if (leaf.LeafType == LeafType.MappingDtd || leaf.LeafType == LeafType.ElnerenDtd)
                    {
                        IElneren elneren = GetElneren(leaf);
                        if (StringHelper.Equals(studyFileTag.StudyID, elneren.StudyID, true, true, true))
                        {
                            string hrefToChk = ElnerenLogic.ResolveFolderMapping(elneren, studyFileTag.FileTag, studyFileTag.SiteID);
                            hrefToChk = Path.Combine(hrefToChk, fileName);
                            hrefToChk = hrefToChk.ToLower().Replace('\\', '/');
                            if (xlinkHrefs.Contains(hrefToChk))
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion

        #region Private constants
        // private constant
        string DEFAULTSTFNAME = "ELNEREN-";
        #endregion Private constants

        #region Private member variables
        //logger instance
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        #endregion
    }
}
