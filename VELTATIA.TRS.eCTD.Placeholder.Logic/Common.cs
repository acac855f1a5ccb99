/*
 * Creates placeholder leaves for ELNEREN data inside a submission's folders, and reuses a leaf
 * already in the target folder when its file name matches. SavePlaceHolderLeaves walks each
 * placeholderLeaf child of an XML node and reads its attributes through GetAttributeValue. It
 * looks for an existing leaf with ValidateFolders; when there is none, it builds one with
 * AddNewleaf, which takes its position from NewSortOrder and stores it. The ICH framework logic
 * and the ELNEREN logic are looked up again on each use, from the first DTD info not marked out of
 * date. New leaves are audited, and when an ELNEREN object is passed, every leaf is added to its
 * document content.
 */
using System;
using System.Linq;
using System.Xml;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.AuditTrail.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic.Helper;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Package.Interface;
using VELTATIA.TRS.Common.Package.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.Common.ELNEREN.Package.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Win.IO;
using VELTATIA.TRS.Common.Win.Interface;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.ICH.Base.Interface;
using VELTATIA.TRS.eCTD.ICH.Base.Logic;
using VELTATIA.TRS.eCTD.Placeholder.Interface;
using VELTATIA.TRS.eCTD.ELNEREN.Base.Interface;
using IClientIchDtd = VELTATIA.TRS.eCTD.ICH.Base.Interface.IClientIchDtd;
using Unity;

namespace VELTATIA.TRS.eCTD.Placeholder.Logic
{
    /// <summary>
    /// Services arrive through Unity property injection, so the [Dependency] properties must be set
    /// before any public method runs.
    /// </summary>
    public class Common : ICommon
    {
        /// <summary>
        /// Returns null when there is no current ICH DTD, no package is found, or the DTD object is
        /// not a ClientIchDtd.
        /// </summary>
        private FrameworkCommon ICHFrameworkCommonLogic()
        {
            var ichDtd = GetIchDtd() as ClientIchDtd;
            return ichDtd?.ICHFrameworkCommonLogic;
        }

        private IClientIchDtd GetIchDtd()
        {
            // When every DTD info is flagged out of date, the version is null and that null is
            // what the package lookup receives.
            var ichDtdVersion = TrsApplication.Value.IchDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.IchDTDVersion;
            // The `as` cast gives null for a package that does not implement the client MEF
            // interface, and null is then returned.
            var ichPackage = TrsApplication.Value.FindIchMefPackage(ichDtdVersion) as VELTATIA.TRS.Common.ICH.Package.Interface.IClientMefPackage;
            return ichPackage?.EctdIchDtd;
        }

        /// <summary>
        /// Resolved anew on every read, so it follows whichever ELNEREN DTD is current at call time;
        /// yields null when no package or logic is found.
        /// </summary>
        private Func<IElneren> CreateElneren
        {
            get
            {
                var elnerenDtdVersion = TrsApplication.Value.ElnerenDtdInfos.FirstOrDefault(t => !t.IsOutDateDtd)?.ElnerenDTDVersion;
                // Unlike GetIchDtd, this is a hard cast, so a package of another type throws
                // InvalidCastException, while a null package passes through as null.
                var elnerenMefPackage = (VELTATIA.TRS.Common.ELNEREN.Package.Interface.IClientMefPackage)TrsApplication.Value.FindElnerenMefPackage(elnerenDtdVersion);
                return elnerenMefPackage?.EctdElnerenDtd?.ElnerenLogic;
            }
        }

        #region private service

        [Dependency]
        public Func<IServiceHelper> GetServiceHelper
        {
            get; set;
        }

        [Dependency]
        public Lazy<VELTATIA.TRS.Common.Package.Interface.ITrsApplication> TrsApplication { get; set; }

        [Dependency]
        public Func<SubmissionCommonService> SubmissionCommonService { get; set; }

        #endregion
        #region public fuction
        public ILeafObject AddNewleaf(string title, string leafPath, string fileName, IFolderObject folder)
        {
            // A blank file name or title each falls back to the other: title "Report" with file
            // name "" gives file name "Report". Only string.Empty is tested, so a null argument
            // stays null.
            fileName = fileName == string.Empty ? title : fileName;
            title = title != string.Empty ? title : fileName;
            var leaf = folder.CreateLeafObject();
            leaf.LeafType = LeafType.ElnerenFiles;
            leaf.Name = leaf.Description = title;
            leaf.LifeCycleOrigin = 0;
            leaf.ParentFolder = folder;
            leaf.Operation = Operation.NoOperation;
            // The new leaf is placed one past the highest sort order already known for the folder,
            // so it sorts last.
            leaf.SortOrder = NewSortOrder(folder);
            leaf.PrepareHref(Path.Combine(leafPath, fileName), false);
            leaf.HRef = leaf.xlinkHref;
            // ResetHrefForProducts may supply a replacement href; an empty result keeps the href
            // copied from xlinkHref.
            var baseLogic = ICHFrameworkCommonLogic().ResetHrefForProducts(leaf);
            leaf.HRef = baseLogic == string.Empty ? leaf.HRef : baseLogic;
            // The leaf is only stored here and is not added to the folder's leaves;
            // SavePlaceHolderLeaves does that afterwards for new leaves.
            leaf.InsertDb();
            return leaf;
        }
        /// <summary>
        /// Takes the larger of the node group's recorded last child sort order and the highest sort
        /// order among the folder's leaves, then adds 1. With a recorded value of 3 and leaves at 1
        /// and 5, the result is 6; with an empty folder and a recorded value of 0, it is 1.
        /// </summary>
        private double NewSortOrder(IFolderObject targetFolder)
        {
            var dbValue = targetFolder.NodeGroup.LastChildSortOrder;
            var objValue = 0.0d;
            var computedValue = 0.0d;

            foreach (ILeafObject obj in targetFolder.Leaves)
            {
                if (obj.SortOrder > objValue)
                    objValue = obj.SortOrder;
            }
            computedValue = dbValue > objValue ? dbValue : objValue;
            return computedValue + 1;
        }


        public string GetNewTitle(string studyId, string studyTitle, bool applyDefaultTitle, bool isByPassNamingConvention = false)
        {
            // The bypass keeps the trimmed study id unchanged, otherwise FormatTitle shapes it
            // with a limit of 56. A null studyId throws here, before applyDefaultTitle is checked.
            var title = isByPassNamingConvention ? studyId.Trim() : new DmsDocumentHelper().FormatTitle(studyId.Trim(), 56, false);
            // With applyDefaultTitle false, the formatted id is discarded and studyTitle is
            // returned as given.
            if (applyDefaultTitle)
                title = "ELNEREN-" + title;
            else
                title = studyTitle;
            return title;
        }

        /// <summary>
        /// Get Attribute Value.
        /// </summary>
        /// <param name="node">XML node.</param>
        /// <param name="attrName">Attribute name.</param>
        /// <returns>Return attribute value.</returns>
        public string GetAttributeValue(XmlNode node, string attrName)
        {
            // Names are matched exactly and case-sensitively, and the first match wins. A missing
            // attribute gives the same empty string as an empty value.
            string outString = string.Empty;
            if (node.Attributes != null)
            {
                foreach (XmlAttribute attr in node.Attributes)
                {
                    if (attr.Name == attrName)
                    {
                        outString = attr.Value;
                        break;
                    }
                }
            }
            return outString;
        }

        /// <summary>
        /// Get File name from Path.
        /// </summary>
        /// <param name="href">Href path string.</param>
        /// <returns>Return extracted file name from href path.</returns>
        public string GetFileNameFromHref(string href)
        {
            char[] c = new char[2];
            c[0] = '\\';
            c[1] = '/';
            // Splits on both separators, so Windows-style and URL-style paths work: "m3\\32/a.pdf"
            // gives "a.pdf". An href ending in a separator gives an empty string.
            string[] s = href.Split(c);
            string fileName = string.Empty;
            int size = s.Length - 1;
            if (size >= 0)
            {
                fileName = s[size];
            }
            return fileName;
        }

        /// <summary>
        /// Validate the given file.
        /// </summary>
        /// <param name="folder">Folder object.</param>
        /// <param name="fileName">File name.</param>
        /// <param name="leafType">Enum leaf type.</param>
        /// <returns>Return Leaf name.</returns>
        public ILeafObject ValidateFolders(IFolderObject folder, string fileName, LeafType leafType)
        {
            // Returns the first leaf in the folder that matches, or null. Leaf types not listed in
            // the switch never match.
            ILeafObject leafObj = null;

            foreach (ILeafObject obj in folder.Leaves)
            {
                switch (leafType)
                {
                    case LeafType.M2Files:
                    case LeafType.M3Files:
                    case LeafType.ElnerenFiles:
                        // Under body-data folders only the file-name part of each href is
                        // compared, ignoring case, so a leaf stored in a deeper subfolder still
                        // matches.
                        if (folder.LeafPath.StartsWith("m3/32-body-data"))
                        {
                            var fileNameInHref = folder.CreateLeafObject().GetFileNameFromHref(obj.HRef);
                            if (string.Compare(fileNameInHref, fileName, true) == 0)
                                leafObj = obj;
                        }
                        // Everywhere else, the whole href is compared, ignoring case, with the
                        // folder's leaf path joined to the file name.
                        if (string.Compare(obj.HRef, Path.Combine(folder.LeafPath, fileName), true) == 0)
                        {
                            leafObj = obj;
                        }

                        break;
                    case LeafType.Study:
                    case LeafType.Drug:
                        // Study and drug leaves match by name, with or without the "ELNEREN-" prefix
                        // that GetNewTitle may add.
                        if (string.Compare(obj.Name, fileName, true) == 0 || string.Compare(obj.Name, "ELNEREN-" + fileName, true) == 0)
                            leafObj = obj;
                        break;
                }
                if (leafObj != null)
                {
                    break;
                }
            }
            return leafObj;
        }

        /// <summary>
        /// Save Place Holder leaf And Update elneren file.
        /// </summary>
        /// <param name="elnerenXmlNode">ELNEREN XML node.</param>
        /// <param name="folder">Folder object.</param>
        /// <param name="sub">Submission object.</param>
        /// <param name="newElneren">Ineterface of IElneren.</param>
        /// <returns>True or False.</returns>
        public bool SavePlaceHolderLeaves(XmlNode elnerenXmlNode, IFolderObject folder, ISubmission sub, IElneren newElneren)
        {
            string title = string.Empty;
            string fileName = string.Empty;
            string fileTag = string.Empty;
            string siteId = string.Empty;
            bool ignoreUnderScores = false;
            string path = string.Empty;

            var dmsDocumentManager = new DmsDocumentHelper();
            ILeafObject leafObj = null;
            bool existFile = false;

            // Each placeholderLeaf node is handled on its own; the per-node state is reset below
            // so nothing carries over from the previous node.
            foreach (XmlNode node in elnerenXmlNode.SelectNodes("placeholderLeaf"))
            {
                //Getting elneren replacement values from stfbuilder
                title = GetAttributeValue(node, "title");
                fileName = GetAttributeValue(node, "fileName");
                ignoreUnderScores = GetAttributeValue(node, "ignoreUnderScores") == "true";
                // The file name is normalised by FormatTitle (limit 64) before the title fallback,
                // so a node without a title gets the formatted file name.
                fileName = dmsDocumentManager.FormatTitle(fileName, 64, true, ignoreUnderScores);
                title = title == string.Empty ? fileName : title;
                fileTag = GetAttributeValue(node, "fileTag");
                siteId = GetAttributeValue(node, "siteId");
                path = folder.LeafPath;
                leafObj = null;
                existFile = false;

                string templateId = GetAttributeValue(node, "templatenodeid");
                IFolderObject[] folderObjects = null;

                // With a template node id, the first folder the submission finds for it is the
                // target, and a node whose id matches no folder is skipped entirely.
                if (templateId != string.Empty)
                {
                    folderObjects = sub.FindFolders(templateId);
                    if (folderObjects.Length == 0)
                    {
                        continue;
                    }
                    leafObj = ValidateFolders(folderObjects[0], fileName, LeafType.ElnerenFiles);
                    path = folderObjects[0].LeafPath;
                }
                else
                {
                    leafObj = ValidateFolders(folder, fileName, LeafType.ElnerenFiles);
                    path = folder.LeafPath;
                }
                if (leafObj != null)
                {
                    existFile = true;
                }

                else if (leafObj == null)
                {
                    // A new leaf goes into the same target folder that was searched, and its audit
                    // entry passes title, file name and folder name in that order.
                    var targetFolder = folderObjects == null ? folder : folderObjects[0];
                    leafObj = AddNewleaf(title, path, fileName, targetFolder);
                    var targetFolderName = ICHFrameworkCommonLogic().GetFolderNameForAuditTrail(targetFolder);
                    GetServiceHelper.Invoke().AuditTrailService.Audit(new TrsHistory(leafObj.ID, 4, "AuditTrail.PlaceholderLeaf.Created.3", new string[] { title, fileName, targetFolderName }));
                }
                if (newElneren != null)
                {
                    // Reused and new leaves alike are registered with the ELNEREN document content
                    // under the node's file tag and site id.
                    newElneren.AddDocContent(leafObj.ID, leafObj.Name, fileTag, siteId);
                    // When the ELNEREN's parent template node is the leaf's own folder, the href is
                    // rebuilt from the ELNEREN folder mapping for this file tag and site and stored
                    // lower case with forward slashes.
                    if (newElneren.NodeGroup.DataModel.ParentTemplateNodeId == leafObj.ParentFolder.TemplateNodeID)
                    {
                        // The file name is taken again from the leaf's stored href rather than
                        // from the node, then formatted as before. For example, an href ending in
                        // "Report A.pdf" is joined to the mapped path, lower-cased and given
                        // forward slashes.
                        path = CreateElneren().ResolveFolderMapping(newElneren, fileTag, siteId);
                        fileName = GetFileNameFromHref(leafObj.HRef);
                        fileName = dmsDocumentManager.FormatTitle(fileName, 64, true, ignoreUnderScores);
                        path = Path.Combine(path, fileName);
                        leafObj.HRef = path.ToLower().Replace('\\', '/');
                        leafObj.UpdateDb();
                    }
                }

                // Existing leaves are already in the folder, so only new ones are inserted, into
                // the folder the template id resolved to, or the passed folder when there is none.
                if (leafObj != null && !existFile)
                    (folderObjects == null ? folder : folderObjects[0]).InsertLeaf(leafObj);
            }
            // The result is true for every run, including when nodes are skipped, so failures show
            // only as exceptions from the calls above.
            return true;
        }
        #endregion
    }
}
