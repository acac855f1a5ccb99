using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.XPath;

using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Core.Base;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;

using log4net;
using LogManager = log4net.LogManager;

namespace VELTATIA.TRS.eCTD.Framework.Logic
{
    public class AutoTitleModule : IAutoTitleModule, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private FrameworkCommon _frameworkCommonLogic;

        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.eCTD.Core.Base.FrameworkCommon> GetFrameworkCommonLogic { get; set; }

        protected VELTATIA.TRS.eCTD.Core.Base.FrameworkCommon FrameworkCommonLogic
        {
            get
            {
                if (this._frameworkCommonLogic == null && this.GetFrameworkCommonLogic != null)
                {
                    this._frameworkCommonLogic = this.GetFrameworkCommonLogic();
                }

                return this._frameworkCommonLogic;
            }
        }

        private IServiceHelper _serviceHelper;

        [global::Unity.Dependency]
        public Func<VELTATIA.TRS.Common.Core.Interface.IServiceHelper> GetServiceHelper { get; set; }

        protected IServiceHelper ServiceHelper => this._serviceHelper ?? (this._serviceHelper = this.GetServiceHelper?.Invoke());

        [global::Unity.InjectionConstructor]
        public AutoTitleModule()
        {
        }

        /// <summary>
        /// True when no other leaf of the whole submission carries newName under the same effective
        /// parent. Placeholder leaves and a null leaf are never treated as conflicting.
        /// </summary>
        private bool IsProper4Title(ILeafObject leafObj, string newName)
        {
            if (leafObj == null || leafObj.LeafType == LeafType.Placeholder)
                return true;

            var istrue = true;
            var leaves = leafObj.Submission.Leaves as LeafObjectCollection;
            foreach (ILeafObject leaf in leaves)
            {
                if (leafObj.ID != leaf.ID && leaf.Name == newName)
                {
                    if (this.HasSameParentNodeWithoutHolder(leaf, leafObj))
                    {
                        istrue = false;
                        break;
                    }
                }
            }

            return istrue;
        }

        private MetaDataCollection ArrayMetadataToCollection(IMetaData[] array)
        {
            var collection = new MetaDataCollection();
            foreach (var data in array)
            {
                var metaData = data as MetaData;
                collection.Add(metaData);
            }

            return collection;
        }

        private string GetFolderTitle(ILeafObject leafObject)
        {
            string title = leafObject.ParentFolder.Title;
            // Variables of the form ${Name} are filled from the folder's node group properties;
            // names without a matching property stay in the title as written.
            if (title.IndexOf("$") > -1 && leafObject.ParentFolder.NodeGroup != null)
            {
                var properties = this.GetFolderNodeGroupProperties(leafObject);
                if (properties != null)
                {
                    foreach (IMetaData property in properties)
                    {
                        if (title.IndexOf("${" + property.Name + "}") > -1)
                        {
                            title = title.Replace($"${{{(string)property.Name}}}", property.Value);
                        }
                    }
                }
            }

            return title;
        }

        /// <summary>
        /// Decides whether two leaves count as siblings. If both parent folders' titles contain
        /// "$", use the same variables in the same order, and resolve to the same auto-rename text,
        /// the comparison moves one folder level up, so leaves in separate generated folders of one
        /// group still collide.
        /// </summary>
        private bool HasSameParentNodeWithoutHolder(ILeafObject leaf1, ILeafObject leaf2)
        {
            // Both parents are looked up before the null check below, so a null leaf reaches
            // leaf.ParentFolder first; callers only pass leaves taken from collections.
            var leaf1Parent = this.FrameworkCommonLogic.GetParentFolder(leaf1.ParentFolder);
            var leaf2Parent = this.FrameworkCommonLogic.GetParentFolder(leaf2.ParentFolder);
            var istrue = true;
            var isAutoTitlechild = false;
            if (leaf1 == null || leaf2 == null)
            {
                return false;
            }
            else if (leaf1Parent == null || leaf2Parent == null)
            {
                return false;
            }
            else
            {
                long leaf1FolderID, leaf2FolderID;
                //Get leaf auto title folder
                if (leaf1.ParentFolder.Title.IndexOf("$") != -1 && leaf2.ParentFolder.Title.IndexOf("$") != -1)
                {
                    string[] leaf1Variables = this.GetVariables(leaf1.ParentFolder.Title);
                    string[] leaf2Variables = this.GetVariables(leaf2.ParentFolder.Title);

                    if (leaf1Variables.Length != leaf2Variables.Length || leaf1Variables.Length == 0 || leaf2Variables.Length == 0)
                    {
                        isAutoTitlechild = false;
                    }
                    else
                    {
                        bool isAutoTitlechild1 = true;
                        for (int i = 0; i < leaf1Variables.Length; i++)
                        {
                            if (leaf1Variables[i] != leaf2Variables[i])
                            {
                                isAutoTitlechild1 = false;
                                break;
                            }
                        }

                        if (isAutoTitlechild1)
                        {
                            string leaf1FolderAutoTitle = leaf1Parent.AutoRename;
                            string leaf2FolderAutoTitle = leaf2Parent.AutoRename;

                            // A folder without AutoRename makes the pair non-conflicting, even
                            // when the folder IDs compared below would match.
                            if (leaf1FolderAutoTitle == null || leaf2FolderAutoTitle == null)
                            {
                                istrue = false;
                            }
                            else
                            {
                                string leaf1Str = this.ReplaceVariable(leaf1, leaf1FolderAutoTitle);
                                string leaf2Str = this.ReplaceVariable(leaf2, leaf2FolderAutoTitle);

                                // When the variables replace nothing on either side, the two
                                // auto-rename texts are treated as the same group without
                                // comparing them.
                                if (leaf1Str == leaf1FolderAutoTitle && leaf2Str == leaf2FolderAutoTitle)
                                {
                                    isAutoTitlechild = true;
                                }
                                else if (leaf1Str == leaf2Str)
                                {
                                    isAutoTitlechild = true;
                                }
                            }
                        }
                    }
                }

                if (!isAutoTitlechild)
                {
                    leaf1FolderID = leaf1.ParentFolder.ID;
                    leaf2FolderID = leaf2.ParentFolder.ID;
                }
                else
                {
                    leaf1FolderID = leaf1.ParentFolder.ParentFolder.ID;
                    leaf2FolderID = leaf2.ParentFolder.ParentFolder.ID;
                }


                if (leaf1FolderID != leaf2FolderID)
                    istrue = false;

                return istrue;
            }
        }

        /// <summary>
        /// Returns the bare variable names in the order they appear; for "Study ${Site} ${Dose}"
        /// the result is ["Site", "Dose"]. A title without variables yields an empty array.
        /// </summary>
        private string[] GetVariables(string str)
        {
            var regex = new Regex(@"\$\{[A-Za-z0-9\s\-_]+\}");
            var matches = regex.Matches(str);

            var variables = new string[matches.Count];
            int i = 0;
            foreach (Match m in matches)
            {
                variables[i] = m.Value;
                variables[i] = variables[i].Replace("$", "");
                variables[i] = variables[i].Replace("{", "");
                variables[i] = variables[i].Replace("}", "");
                i++;
            }

            return variables;
        }


        protected MetaDataCollection GetFolderNodeGroupProperties(ILeafObject leaf)
        {
            // For a PUI folder the properties come from the folder above it, since the PUI
            // folder's own node group is not used.
            return leaf.ParentFolder.FolderType == FolderType.Folder_PUI ? this.FrameworkCommonLogic.GetParentFolder(leaf.ParentFolder).NodeGroup.Properties as MetaDataCollection : leaf.ParentFolder.NodeGroup.Properties as MetaDataCollection;
        }

        /// <summary>
        /// Checks whether another non-reference leaf in the same folder already points at the same
        /// link target with its file name swapped for newName; for HRef "m1/eu/a.pdf" and newName
        /// "b.pdf" the target checked is "m1/eu/b.pdf".
        /// </summary>
        protected virtual bool IsProper4XlinkHref(ILeafObject leafObj, string newName)
        {
            if (leafObj == null || leafObj.LeafType == LeafType.Placeholder)
                return true;

            var istrue = true;
            var hrefFirstPart = leafObj.HRef.Substring(0, leafObj.HRef.LastIndexOf("/") + 1);
            string formatcheckHref = hrefFirstPart + newName;
            var leaves = leafObj.ParentFolder.Leaves as LeafObjectCollection;
            foreach (ILeafObject leaf in leaves)
            {
                if (leafObj.ID != leaf.ID && leaf.LeafType != LeafType.Reference && leaf.HRef == formatcheckHref)
                {
                    if (this.HasSameParentNodeWithoutHolder(leaf, leafObj))
                    {
                        istrue = false;
                        break;
                    }
                }
            }

            return istrue;
        }


        protected MetaDataCollection GetFolderNodeGroupRecursiveProperties(ILeafObject leaf)
        {
            MetaDataCollection collection = null;

            if (leaf.ParentFolder.FolderType == FolderType.Folder_PUI)
            {
                var parentFlder = this.FrameworkCommonLogic.GetParentFolder(leaf.ParentFolder);
                collection = this.ArrayMetadataToCollection(parentFlder.NodeGroup.RecursiveProperties);
            }
            else
            {
                collection = this.ArrayMetadataToCollection(leaf.ParentFolder.NodeGroup.RecursiveProperties);
            }

            return collection;
        }

        /// <summary>
        /// Returns a title unique among comparable leaves, adding "-NN" when needed; a null title
        /// gives null, and a null or unrelated oldTitle skips the reuse of an existing suffix.
        /// </summary>
        public virtual string GenerateProperName(ILeafObject leaf, string newTitle, string oldTitle)
        {
            if (newTitle == null)
            {
                return null;
            }

            int indexNo = 0;
            var lastIndex = newTitle.LastIndexOf(".");
            int index = 2; //一行两位
            if (oldTitle != null && oldTitle.IndexOf(newTitle) == 0)
            {
                string urlMatch = string.Empty;
                // Builds a pattern such as "Report\-[0-9]{2}$" for newTitle "Report": the old
                // title must be the new title followed by exactly one dash and two digits at its
                // end, so "Report-03" matches and "Report-3" or "Report-003" does not.
                urlMatch = Regex.Escape(newTitle) + "(-[0-9]{" + index.ToString() + "})$"; 
                Regex objRegex = new Regex(urlMatch);
                Match urlMatch1 = objRegex.Match(oldTitle);
                int lastOldNo = -1;
                if (urlMatch1.Success)
                {
                    if (oldTitle.Length > newTitle.Length)
                    {
                        // The two characters after the last dash are parsed; for "Report-03"
                        // lastOldNo is 3. Convert.ToInt16 cannot fail here because the regex has
                        // already limited them to two digits.
                        lastOldNo = Convert.ToInt16(oldTitle.Substring(oldTitle.LastIndexOf('-') + 1, index));
                    }

                    // A stored suffix "-00" gives lastOldNo 0 and is dropped, so the search
                    // restarts from the bare title; any other suffix is kept, so a leaf already
                    // named "Report-03" keeps "-03" instead of being renumbered.
                    if (lastOldNo != 0)
                    {
                        newTitle = oldTitle;
                    }
                }

            }

            // Suffixes are always appended to this base and never to the previous attempt, so
            // tries run "Report-01", "Report-02", not "Report-01-02". If the kept old title
            // already has a suffix, the base includes it, e.g. "Report-03-01".
            string oldFilename = newTitle;
            // Loops until no other leaf in the submission with the same effective parent has this
            // name. D2 gives two digits up to 99 and more digits from 100 onward, e.g. "-100",
            // which the regex above will no longer recognise.
            while (!this.IsProper4Title(leaf, newTitle))
            {
                indexNo++;
                string format = string.Format("{0:D" + index.ToString() + "}", indexNo); //一行两位
                newTitle = oldFilename + "-" + format;
            }

            return newTitle;
        }

        public virtual void ChangeTitle(ILeafObject leaf, string newName)
        {
            // Null or empty names leave the leaf untouched. The audit entry is written only when
            // the name really changes, but the file object is saved either way.
            if (newName == null || newName == string.Empty)
            {
                return;
            }

            
            string oldName = leaf.Name;
            string tempName = newName;

            if (oldName != tempName)
            {
                leaf.Name = tempName;
                leaf.UpdateDb();
                this.ServiceHelper.AuditTrailService.AuditAsync(new VELTATIA.TRS.Common.AuditTrail.Base.TrsHistory(this.ServiceHelper.LoginService.User.Name, leaf.ID, 4, "AuditTrail.Leaf.Modified.3", "Title", "Title: " + oldName, "Title: " + tempName));
            }

            //修改leaf中相关数据和文件名
            if (leaf.FileObject != null)
                leaf.FileObject.UpdateDb();

            this.UpdateTitleOfReferenceLeafs(leaf);
        }

        public void UpdateTitleOfReferenceLeafs(ILeafObject leaf)
        {
        }

        public virtual string ReplaceVariable(ILeafObject leafObject, string name)
        {
            string newName = name;
            if (leafObject.ParentFolder == null || leafObject.ParentFolder.ParentFolder == null || leafObject.ParentFolder.ParentFolder.Title == null)
                return name;

            return newName;
        }

        public string CheckNameOccupied(ILeafObject leafObj, string newName, ArrayList leaves, ref IList<long> invalidLeaf)
        {
            // 文件名不重复
            string strInfo = string.Empty;
            // Only EU leaves are checked. The returned text is always empty, so callers learn
            // about conflicts only through invalidLeaf.
            if (leafObj == null || leafObj.LeafType != LeafType.EU)
                return strInfo;

            var leavesDest = leafObj.ParentFolder.Leaves as LeafObjectCollection;
            using (IDmsMetaRepository dmsMetaRepo = this.ServiceHelper.GetDmsMetaRepository())
            {

                foreach (ILeafObject leaf in leavesDest)
                {
                    if (leaf.ID != leafObj.ID && leaf.LeafType == LeafType.EU && leaf.Name == newName)
                    {
                        // Clashing names count here only when the two leaves are siblings in
                        // the sense above.
                        if (this.HasSameParentNodeWithoutHolder(leaf, leafObj))
                        {

                            var leavesSource = leaves as LeafObjectCollection;
                            if (leavesSource != null && leavesSource.Contains(leaf))
                            {
                                var dmsSource = this.ServiceHelper.DmsManager.GetDriverServiceEndpoint(leafObj.DmsRendition.Dms);
                                var dmsDest = this.ServiceHelper.DmsManager.GetDriverServiceEndpoint(leaf.DmsRendition.Dms);
                                // A clashing leaf that is also in the passed list is skipped when
                                // it is not being deleted, its folder auto-renames, and the two
                                // are not both local files on repositories that allow ignoring the
                                // check.
                                if (leaf.Operation != Operation.Delete && !(leafObj.FileLocator == FileLocator.Local && leaf.FileLocator == FileLocator.Local && dmsMetaRepo.CanIgnoreCheckNameOccupied(dmsSource) && dmsMetaRepo.CanIgnoreCheckNameOccupied(dmsDest)) && leaf.ParentFolder.AutoRename != null)
                                {
                                    continue;
                                }
                            }

                            invalidLeaf.Add(leaf.ID);
                            string newLeafFolderTitle = this.GetFolderTitle(leafObj);
                            string oldLeafFolderTitle = this.GetFolderTitle(leaf);
                        }
                    }
                }
            }

            return strInfo;
        }

        public virtual String ToTitleCase(String word)
        {
            if (StringHelper.IsNullOrEmpty(word, true)) return word;
            // Lowering first is needed because TextInfo.ToTitleCase leaves words that are all
            // upper case unchanged, so "CLINICAL" would not become "Clinical".
            word = word.ToLower();
            return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(word);
        }

        /// <summary>
        /// Picks the template title for the leaf's language. A non-empty XmlLang that differs from
        /// the region's LanguageCode and is not "[Empty]" selects that language's title, falling
        /// back to the folder's default; otherwise the region language's title is used when
        /// supported languages are configured.
        /// </summary>
        public virtual string GetGuidelineName(ILeafObject leaf)
        {
            var folder = leaf.GetExtentionParentFolder();

            if (folder == null)
            {
                return null;
            }

            var lgCode = this.GetFrameworkCommonLogic().GetConfigurationByKey(leaf.Submission?.RegionConfiguration, "LanguageCode");

            var property = leaf.Property;

            string autoTitle = null;

            const string emptyValue = "[Empty]";

            var folderObj = folder as FolderObject;

            if (property != null)
            {
                //set Title

                object tt = property.GetValue("XmlLang");
                if(tt!=null)
                {
                    var xmlLang = tt as string;

                    if (!string.IsNullOrWhiteSpace(xmlLang) && !string.IsNullOrEmpty(lgCode) && !xmlLang.Equals(lgCode, StringComparison.InvariantCultureIgnoreCase) && xmlLang.ToLower() != emptyValue.ToLower())
                    {
                        folderObj.AutoTitleByLanguages?.TryGetValue(xmlLang, out autoTitle);
                        if (string.IsNullOrEmpty(autoTitle) && folder.AutoTitle != null)
                        {
                            autoTitle = folder.AutoTitle;
                        }
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(autoTitle))
            {
                //set Title
                var languages = this.GetFrameworkCommonLogic().GetSupportLanguageCode(leaf.Submission?.RegionConfiguration);
                if (languages != null)
                {
                    // When a language dictionary and code exist but hold no entry for the code,
                    // autoTitle stays null and the method returns null rather than the default
                    // title.
                    if (folderObj.AutoTitleByLanguages != null && lgCode != null)
                        folderObj.AutoTitleByLanguages.TryGetValue(lgCode, out autoTitle);
                    else
                        autoTitle = folder.AutoTitle;
                }
                else autoTitle = folder.AutoTitle;
            }

            if (string.IsNullOrWhiteSpace(autoTitle))
            {
                return null;
            }

            autoTitle = this.ReplaceVariable(leaf, autoTitle);

            return autoTitle;
        }

        /// <summary>
        /// The service helper is disposed only if it was created; the factories are cleared so
        /// later access through the properties yields null instead of a new instance.
        /// </summary>
        public virtual void Dispose()
        {
            ((IDisposable)this._serviceHelper)?.Dispose();
            this.GetServiceHelper = null;
            this._frameworkCommonLogic = null;
            this.GetFrameworkCommonLogic = null;
        }
    }
}
