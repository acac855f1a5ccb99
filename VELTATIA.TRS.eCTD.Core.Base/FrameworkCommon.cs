/*
 * Collects shared helpers for building submission trees: reading template and configuration flags,
 * formatting titles, creating and locating node-extension folder groups, comparing folder
 * metadata, relocating or deleting superseded files in the document store, and reading study
 * document-content entries. Collaborators arrive as factory delegates through Unity property
 * injection, and three of them are cached lazily on first read. Node-extension creation finds a
 * sort order from siblings and leaves, writes title, folder name, leaf path, subfolder flag and
 * level metadata, inserts the group, audits it and attaches it to its parent. File relocation runs
 * GetSourceDmsDocument, then MoveFile or DeleteFileNotMoveFile, and finally CascadeFolderDelete to
 * prune folders left empty. Many virtual members return fixed empty or false results in this
 * class.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using VELTATIA.TRS.Common.Configuration.Interface;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Logging.Timer;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.ELNEREN.Base.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Logic;
using log4net;
using System.Xml;
using Unity;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.AuditTrail.Base;
using VELTATIA.TRS.WCF.DMS.Repository.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Base.Model;

namespace VELTATIA.TRS.eCTD.Core.Base
{
    /// <summary>
    /// Instances keep the injected factories, three lazily filled caches and two fixed helper
    /// objects; nothing else is held between calls, so most methods depend only on their arguments,
    /// configuration and the services the factories return.
    /// </summary>
    public class FrameworkCommon
    {
        /// <summary>
        /// One static logger named after the declaring type; caught exceptions are logged through
        /// it before they are rethrown or turned into false or null results.
        /// </summary>
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        ///  Gets or sets a value indicating whether the EctdTemplate instance.
        /// </summary>
        [Dependency]
        public Func<IEctdTemplate> GetEctdTemplateService { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the config instance.
        /// </summary>
        [Dependency]
        public Func<IConfig> GetConfigService { get; set; }

        /// <summary>
        /// Factory for the service helper that supplies the DMS repository, DMS manager, login,
        /// audit trail and resource services; this class invokes it again at each use instead of
        /// storing the result.
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        /// <summary>
        /// Builds a metadata entry from a node group, a name, a value and a number; both
        /// CreateNodeExtension overloads pass the numbers 1 to 5 in the order they add Title,
        /// FolderName, LeafPath, IsSubFolder and Level.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> MetaDataInstanceWith4Params { get; set; }

        /// <summary>
        /// Supplies a new node group each time a CreateNodeExtension overload starts building a
        /// node extension.
        /// </summary>
        [Dependency]
        public Func<INodeGroup> NodeGroupInstance { get; set; }

        /// <summary>
        /// Used only by the second CreateNodeExtension, to look up the folder of the parent node
        /// group for its audit entry.
        /// </summary>
        [Dependency]
        public Func<IFolderObject> FolderObjectInstance { get; set; }

        /// <summary>
        /// Cache behind ElnerenLogic.
        /// </summary>
        private IElneren _elnerenLogic;

        [Dependency]
        public Func<IElneren> GetElnerenLogic { get; set; }

        /// <summary>
        /// Created on first read and cached. Stays null while GetElnerenLogic is unset, and tries again
        /// on the next read if the factory returned null.
        /// </summary>
        public IElneren ElnerenLogic
        {
            get
            {
                if (_elnerenLogic == null && GetElnerenLogic != null)
                {
                    _elnerenLogic = GetElnerenLogic();
                }

                return _elnerenLogic;
            }
        }

        /// <summary>
        /// Cache behind LeafObjectLogic.
        /// </summary>
        private ILeafObject _leafObjectLogic;

        [Dependency]
        public Func<ILeafObject> CreateStudyLeaf { get; set; }
        /// <summary>
        /// Same lazy caching as ElnerenLogic, using the CreateStudyLeaf factory.
        /// </summary>
        public ILeafObject LeafObjectLogic  
        {
            get
            {
                if (_leafObjectLogic == null && CreateStudyLeaf != null)
                {
                    _leafObjectLogic = CreateStudyLeaf();
                }

                return _leafObjectLogic;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the MetadataVariable instance.
        /// </summary>
        [Dependency]
        public Func<IMetadataVariable> MetaDatavariableService { get; set; }

        /// <summary>
        /// Cache behind MetaDataVariableObject.
        /// </summary>
        private IMetadataVariable _metaDatavariable;
        /// <summary>
        /// Gets MetadataVariable instance.
        /// </summary>
        protected virtual IMetadataVariable MetaDataVariableObject
        {
            get
            {
                // Fills the cache once the factory yields a non-null instance; later reads return
                // the cached instance without calling the factory.
                if (_metaDatavariable == null && MetaDatavariableService() != null)
                {
                    _metaDatavariable = MetaDatavariableService();
                }
                return _metaDatavariable;
            }
        }

        /// <summary>
        /// Gets TemplateNodeId instance.
        /// </summary>
        protected virtual ITemplateNodeId TemplateNodeIdObject { get; } = new TemplateNodeId();

        /// <summary>
        /// Gets NodeExtensionVariable instance
        /// </summary>
        protected virtual NodeExtensionVariable NodeExtensionVariableObject { get; } = new NodeExtensionVariable();

        /// <summary>
        /// Check that template is advanced template or not
        /// </summary>
        /// <param name="template">Template</param> true if advanced else false
        public virtual bool IsAdvancedTemplate(IEctdTemplate template)
        {
            // Reads the header attribute "level" from the template's own XML document; only a
            // value equal to "advanced" through StringHelper.Equals makes the template advanced.
            string templateLevel = template.ReadHeaderTemplateInfo(template.XmlDocument, "level");
            return StringHelper.Equals(templateLevel, "advanced");
        }

        /// <summary>
        /// Get the template metadata section based on template description.
        /// </summary>
        /// <param name="template">Template object</param>
        /// <returns>return template metadata section</returns>
        public virtual string GetTemplateMetadataSection(IEctdTemplate template)
        {
            // In this class the section is an empty string whatever template is passed.
            string metadataSection = string.Empty;

            return metadataSection;
        }

        /// <summary>
        /// Checks whether the node group holds appendix metadata.
        /// </summary>
        /// <param name="ng">Node group to check.</param>
        public virtual bool IsAppendixMetadata(INodeGroup ng)
        {
            // Always false in this class; the node group is not inspected.
            bool isMetadata = false;

            return isMetadata;
        }

        /// <summary>
        /// Get the readonly config for the configuration name and value.
        /// </summary>
        /// <param name="configName">Configrunaion Name's parameter</param>
        /// <param name="configValue">Configrunaion Value's parameter</param>
        /// <returns>return IConfig object</returns>
        public virtual IConfig GetReadOnlyConfig(string configName, string configValue)
        {
            // A config with an empty Name means no entry exists for this name and value pair, so
            // callers get null, which they test before reading StringValue.
            IConfig config = GetConfigService().GetConfig(configName, configValue);
            if (string.IsNullOrEmpty(config.Name))
                config = null;
            return config;
        }

        /// <summary>
        /// Check that is copy paste is allowed for the passed region.
        /// </summary>
        /// <param name="region">Region's parameter.</param>
        public virtual bool IsCopyPasteAllowedM1toM5(string region)
        {
            // The "All" entry is checked first and grants the permission for every region; only
            // when it is missing or not "true" is the region's own entry read. Example: All =
            // "false" and region entry = "true" gives true; neither entry present gives false.
            IConfig config = GetReadOnlyConfig("Allow Copy Paste M1-M5", "All");
            if ((config != null) && (StringHelper.Equals(config.StringValue, "true")))
            {
                return true;
            }
            else
            {
                config = GetReadOnlyConfig("Allow Copy Paste M1-M5", region);
                if ((config != null) && (StringHelper.Equals(config.StringValue, "true")))
                    return true;
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Always returns an empty folder name in this class; the three arguments are not read.
        /// </summary>
        public virtual string GetProdFolderName(string dosageStrength, string product, string dosageForm)
        {
            string folderName = string.Empty;

            return folderName;
        }

        /// <summary>
        /// From the given nodeGroup object, create and return the Default substance appendix metadata folder name.
        /// </summary>
        /// <param name="nodeGroup">NodeGroup's parameter.</param>
        /// <returns>return string</returns>
        public virtual string GetDefaultSubstanceApendixMetadataFolderName(INodeGroup nodeGroup)
        {
            // Always empty in this class; the node group is not read.
            string folderName = string.Empty;

            return folderName;
        }

        /// <summary>
        /// From the given nodeGroup object, create and return the Default product appendix metadata folder name.
        /// </summary>
        /// <param name="nodeGroup">NodeGroup's parameter.</param>
        /// <returns>return string</returns>
        public virtual string GetDefaultProdApendixMetadataFolderName(INodeGroup nodeGroup)
        {
            // Always empty in this class; the node group is not read.
            string folderName = string.Empty;

            return folderName;
        }

        /// <summary>
        /// Formats file title.
        /// </summary>
        /// <param name="title">Title to format.</param>
        /// <param name="maxLength">Maximum file name length the formatted file name should have.</param>
        /// <returns> Formatted title. </returns>
        public virtual string FormatTitle(string title, int maxLength)
        {
            // Example: title "Study Report 1.2" with maxLength 50 and no extended-character file
            // is trimmed, lowercased to "study report 1.2", then each character outside a-z and
            // 0-9 becomes a hyphen, giving "study-report-1-2".
            string retValue = title.Trim();

            if (title.Length > maxLength)
                retValue = title.Substring(0, maxLength);

            char[] arrSearch;
            char[] arrReplace;

            // Extended-character substitution runs before lowercasing and the regex, so a mapped
            // character whose replacement is a Latin letter or digit survives as that replacement
            // instead of turning into a hyphen.
            if (LoadExtendedChars(out arrSearch, out arrReplace))
            {
                retValue = ReplaceExtendedChars(retValue, arrSearch, arrReplace);
            }

            retValue = retValue.ToLower();

            // Each character outside a-z and 0-9, including spaces, dots and underscores, becomes
            // one hyphen; runs are not collapsed, so "a  b" becomes "a--b".
            var regex = new Regex("[^a-z0-9]");

            retValue = regex.Replace(retValue, "-");
            return retValue;
        }

        /// <summary>
        /// Reads ExtendedCharacters.xml from the application base directory into two parallel
        /// arrays: slot i holds the first character of the name attribute of the root's i-th child,
        /// and the same slot of replaceChar the first character of its replace attribute. Returns
        /// false, with both arrays null, when the file cannot be loaded; the error is logged.
        /// </summary>
        protected virtual bool LoadExtendedChars(out char[] searchChar, out char[] replaceChar)
        {
            string extendedCharFile = new PathHelper().Combine(AppDomain.CurrentDomain.BaseDirectory, "ExtendedCharacters.xml");
            searchChar = null;
            replaceChar = null;

            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(extendedCharFile);
            }
            catch (Exception ex)
            {
                Log.Error("LoadExtendedChars", ex);
                return false;
            }

            // Both arrays are sized by the number of child nodes of the root element, which keeps
            // the index in step with the loop below.
            int charArrLength = doc.SelectSingleNode("/ExtendedCharacters").ChildNodes.Count;

            searchChar = new char[charArrLength];
            replaceChar = new char[charArrLength];

            int count = 0;
            foreach (XmlNode charNode in doc.SelectSingleNode("/ExtendedCharacters").ChildNodes)
            {
                searchChar[count] = charNode.Attributes["name"].Value.ToCharArray()[0];
                replaceChar[count] = charNode.Attributes["replace"].Value.ToCharArray()[0];
                count++;
            }
            return true;
        }

        /// <summary>
        /// Replaces every occurrence of each search character with the replacement at the same
        /// index. Arrays of different lengths return the input unchanged. The presence test looks
        /// at the original string, so a character that appears only because an earlier replacement
        /// produced it is not replaced again.
        /// </summary>
        protected virtual string ReplaceExtendedChars(string originalString, char[] search, char[] replace)
        {
            StringBuilder sb = new StringBuilder(originalString);
            if (search.Length != replace.Length)
                return originalString;
            int count = search.Length;

            for (int i = 0; i < count; i++)
            {
                if (originalString.IndexOf(search[i]) >= 0)
                    sb = sb.Replace(search[i], replace[i]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Tells whether any content type already stored on the DMS file maps to the same DOS
        /// extension as sourceContentType on the file's volume. A null file or empty source type
        /// gives false without opening a repository; exceptions are logged and rethrown.
        /// </summary>
        public virtual bool HasRendition(DmsFile dmsFile, string sourceContentType)
        {
            if (dmsFile == null || StringHelper.IsNullOrEmpty(sourceContentType))
                return false;
            try
            {
                using (LogTimerFactory.DMSTimer(Log, "HasRendition"))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        var types = dmsFile.ContentTypes;
                        var hasRendition = false;
                        foreach (string type in types)
                        {
                            // Both types are mapped through the file's volume, so two differently
                            // named content types with the same extension count as a match.
                            string dmsMimeType = repo.VolumeContentType2DosExt(dmsFile.Volume, type);
                            string targetMimeType = repo.VolumeContentType2DosExt(dmsFile.Volume, sourceContentType);
                            // A pair where both mappings are empty is skipped, so two unknown
                            // types never count as equal.
                            if (StringHelper.IsNullOrEmpty(dmsMimeType) && StringHelper.IsNullOrEmpty(targetMimeType))
                                continue;
                            if (StringHelper.Equals(dmsMimeType, targetMimeType))
                                hasRendition = true;
                        }
                        return hasRendition;
                    }
                }
            }

            catch (Exception ex)
            {
                if (Log.IsErrorEnabled) Log.Error("HasRendition threw exception: ", ex);

                throw;
            }
        }

        /// <summary>
        /// Depth-first search under currentFolder for the folder that corresponds to the
        /// node-extension folder sourceFolder. Only subfolders whose Level metadata equals the
        /// source level, ignoring case, are compared and descended into; the others are skipped
        /// without recursion. Returns null when nothing matches.
        /// </summary>
        public virtual IFolderObject RecValidNodeExtensionFolder(IFolderObject sourceFolder, IFolderObject currentFolder)
        {
            IFolderObject validFolder = null;

            MetaDataCollection rootFolderMetadataCol = (MetaDataCollection)sourceFolder.NodeGroup.Properties;

            string sourceFolderTitle = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);
            string sourceFolderName = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.FolderName);
            string sourceFolderLevel = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Level);

            foreach (IFolderObject subFolder in currentFolder.SubFolders)
            {
                MetaDataCollection subFolderMetadataCol = (MetaDataCollection)subFolder.NodeGroup.Properties;
                string subFolderLevel = subFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Level);
                if (StringHelper.Equals(sourceFolderLevel, subFolderLevel, true))
                {
                    IFolderObject sourceParentFolder = sourceFolder.ParentFolder;
                    IFolderObject currentParentFolder = currentFolder.ParentFolder;

                    string currentFolderTitle = subFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);
                    string currentFolderName = subFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.FolderName);
                    // While title and folder name agree, both chains climb one step as long as
                    // each grandparent is still a node extension, then compare the ancestors'
                    // titles and names; once either chain reaches a grandparent that is not a node
                    // extension, the whole chain has matched and this subfolder is returned. A
                    // failed comparison ends the loop.
                    while (StringHelper.Equals(sourceFolderTitle, currentFolderTitle) && StringHelper.Equals(sourceFolderName, currentFolderName))
                    {
                        if (sourceParentFolder.ParentFolder.FolderType == FolderType.NodeExtension && currentParentFolder.ParentFolder.FolderType == FolderType.NodeExtension)
                        {
                            sourceParentFolder = sourceParentFolder.ParentFolder;
                            currentParentFolder = currentParentFolder.ParentFolder;

                            rootFolderMetadataCol = (MetaDataCollection)sourceParentFolder.NodeGroup.Properties;
                            sourceFolderTitle = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);
                            sourceFolderName = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.FolderName);

                            rootFolderMetadataCol = (MetaDataCollection)currentParentFolder.NodeGroup.Properties;
                            currentFolderTitle = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);
                            currentFolderName = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.FolderName);
                        }
                        else
                        {
                            return subFolder;
                        }
                    }
                }
                else
                {
                    continue;
                }
                // Reached when a same-level subfolder did not match all the way up; the search
                // continues inside it.
                validFolder = RecValidNodeExtensionFolder(sourceFolder, subFolder);
                if (validFolder != null)
                {
                    return validFolder;
                }
            }
            return validFolder;
        }

        /// <summary>
        /// Decides whether two folders describe the same place by their recursive metadata. With no
        /// recursive metadata on either side, only equal LeafPath values, ignoring case, match.
        /// Otherwise names containing "Folder" or "Index" are ignored, each name on both sides must
        /// carry equal values ignoring case, a name on one side only fails the match only if it is
        /// an attribute, and at least one shared name is required.
        /// </summary>
        public virtual bool IsMetadataMatches(IFolderObject sourceFolder, IFolderObject destinationFolder)
        {
            IMetaData[] sourceRecursiveProperties = sourceFolder.NodeGroup.RecursiveProperties;
            IMetaData[] destinationRecursiveProperties = destinationFolder.NodeGroup.RecursiveProperties;

            bool isMetadataValid;

            if (sourceRecursiveProperties.Length == 0 || destinationRecursiveProperties.Length == 0)
            {
                if (StringHelper.Equals(sourceFolder.LeafPath, destinationFolder.LeafPath, true))
                {
                    isMetadataValid = true;
                }
                else
                {
                    isMetadataValid = false;
                }
            }
            else
            {
                // The IndexOf tests are case-sensitive substring checks, so a name such as
                // "FolderName" is left out of the comparison.
                var sourceMetadata = sourceRecursiveProperties.Where(md => md != null && !StringHelper.IsNullOrEmpty(md.Name) && md.Name.IndexOf("Folder") < 0 && md.Name.IndexOf("Index") < 0);
                var destMetadata = destinationRecursiveProperties.Where(md => md != null && !StringHelper.IsNullOrEmpty(md.Name) && md.Name.IndexOf("Folder") < 0 && md.Name.IndexOf("Index") < 0);
                //Count to hold if atleast any metadata collection match
                int matchCount = 0;

                // Example: destination {Product=A, Form=Tab} and source {Product=a}: Product
                // matches ignoring case and counts once; Form is missing from the source and fails
                // only if it is an attribute, otherwise the result is true.
                foreach (IMetaData destMd in destMetadata)
                {
                    bool metadataFound = false;
                    foreach (IMetaData srcMd in sourceMetadata)
                    {
                        if (StringHelper.Equals(srcMd.Name, destMd.Name, true))
                        {
                            if (!StringHelper.Equals(srcMd.Value, destMd.Value, true))
                            {
                                isMetadataValid = false;
                                return isMetadataValid;
                            }
                            else
                            {
                                metadataFound = true;
                                matchCount++;
                                break;
                            }
                        }
                    }
                    if (!metadataFound)
                    {
                        if (destMd.IsAttribute())
                        {
                            isMetadataValid = false;
                            return isMetadataValid;
                        }
                    }
                }
                // Second pass checks names only: a source attribute with no destination entry of
                // that name fails the match; values were already compared above.
                foreach (IMetaData srcMd in sourceMetadata)
                {
                    bool metadataFound = false;
                    foreach (IMetaData destMd in destMetadata)
                    {
                        if (StringHelper.Equals(srcMd.Name, destMd.Name, true))
                        {
                            metadataFound = true;
                            break;
                        }
                    }
                    if (!metadataFound)
                    {
                        if (srcMd.IsAttribute())
                        {
                            isMetadataValid = false;
                            return isMetadataValid;
                        }
                    }
                }

                // Two non-empty collections that share no name at all are treated as not matching.
                if (matchCount > 0)
                {
                    isMetadataValid = true;
                }
                else
                {
                    isMetadataValid = false;
                }
            }
            return isMetadataValid;
        }

        /// <summary>
        /// Walks prevFolder's subtree and, for each subfolder carrying a node-extension Title,
        /// creates or reuses a matching node extension under nodeGroup, then repeats for that
        /// subfolder's children beneath the group just obtained. A subfolder without a title is
        /// skipped together with its whole subtree.
        /// </summary>
        public virtual void RecCreateNodeExtensions(IFolderObject prevFolder, INodeGroup nodeGroup)
        {
            foreach (IFolderObject subFolder in prevFolder.SubFolders)
            {
                MetaDataCollection rootFolderMetadataCol = (MetaDataCollection)subFolder.NodeGroup.Properties;

                string currentFolderTitle = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);

                if (StringHelper.IsNullOrEmpty(currentFolderTitle))
                {
                    continue;
                }
                else
                {
                    INodeGroup currentFolderNG = subFolder.NodeGroup;
                    // The parent folder's template node id is passed so the group records which
                    // template node it hangs under.
                    INodeGroup newRootFolderNG = CreateNodeExtension(nodeGroup, subFolder, prevFolder.TemplateNodeID);

                    if (subFolder.SubFolders.Count > 0)
                    {
                        RecCreateNodeExtensions(subFolder, newRootFolderNG);
                    }
                }
            }
        }

        /// <summary>
        /// creates a nodegroup for NodeExtension and assigns required metadata.
        /// </summary>
        /// <param name="parentFolder">Folder on which NodeExtension needs to be created.</param>
        /// <param name="isNodeExtensionSubfolder">if true NodeExtension will be saved as Subfolder.</param> 
        /// <returns>created node group</returns>
        public virtual INodeGroup CreateNodeExtension(IFolderObject parentFolder, bool isNodeExtensionSubfolder, string title, string folderName, string param)
        {
            // Returns null without creating anything for a missing parent or empty title; also
            // returns null when a sibling node extension under the same template node already has
            // this title and folder name, or when no node-extension template is available.
            if (parentFolder == null || string.IsNullOrEmpty(title))
                return null;

            string region = parentFolder.Submission.Region;

            INodeGroup parentNG = parentFolder.NodeGroup;

            //Create and set the Nodegroup
            if (parentNG.NodeGroups == null)
                parentNG.NodeGroups = new NodeGroupCollection();

            // Owner submission and parent link are set first because the sibling loop below reads
            // newNG.ParentGroup.NodeGroups.
            INodeGroup newNG = NodeGroupInstance();
            //// New Added for NodeGroup - "PARENT GROUP DOES NOT APPEAR IN NODE GROUPS".
            newNG.OwnerSubmission = parentFolder.NodeGroup.OwnerSubmission;
            newNG.ParentGroup = parentNG;
            newNG.DataModel.ParentTemplateNodeId = parentFolder.TemplateNodeID;

            //create ng for NodeExtension and assign SortOrder in same level.
            double sortOrder = 0;

            // Sort order example: sibling node extensions under this template node at 2 and 5 and
            // leaves at 3 give the new group 6, placing it after everything already at this level.
            foreach (INodeGroup childNG in newNG.ParentGroup.NodeGroups)
            {
                MetaDataCollection childNGMetaData = childNG.Properties as MetaDataCollection;
                // Only node extensions attached to the same template node take part, both in the
                // duplicate check and in the highest sort order.
                if (!childNG.IsNodeExtension || childNG.DataModel.ParentTemplateNodeId != parentFolder.TemplateNodeID)
                {
                    continue;
                }
                string childNGTitle = childNGMetaData.GetMetaDataValue(NodeExtensionVariableObject.Title);
                string childNGFolderName = childNGMetaData.GetMetaDataValue(NodeExtensionVariableObject.FolderName);

                // Title and folder name together identify a node extension; an equal pair means it
                // already exists.
                if (StringHelper.Equals(title, childNGTitle) && StringHelper.Equals(folderName, childNGFolderName))
                {
                    return null;
                }

                if (childNG.DataModel.SortOrder > sortOrder)
                    sortOrder = (double)childNG.DataModel.SortOrder;
            }

            foreach (ILeafObject leaf in parentFolder.Leaves)
            {
                if (leaf.SortOrder > sortOrder)
                {
                    sortOrder = leaf.SortOrder;
                }
            }

            newNG.DataModel.SortOrder = sortOrder + 1;

            //create ng for NodeExtension
            newNG.Template = newNG.CreateEctdTemplate().GetNodeExtensionTemplate();
            if (newNG.Template == null)
                return null;

            //getting and setting metadata
            MetaDataCollection todoCol = (MetaDataCollection)newNG.Properties;
            todoCol.Add(MetaDataInstanceWith4Params(newNG, "Title", title, 1L));

            // The folder name is reshaped by the document helper's FormatTitle with its own length
            // as the limit; the Title entry is stored as given.
            if (!string.IsNullOrEmpty(folderName))
            {
                folderName = new Common.Core.Logic.Helper.DmsDocumentHelper().FormatTitle(folderName, folderName.Length, false);
            }

            todoCol.Add(MetaDataInstanceWith4Params(newNG, "FolderName", folderName, 2L));

            // As a subfolder the group gets its own leaf path, parent path plus folder name, and
            // an IsSubFolder entry; otherwise it shares the parent's leaf path and has no such
            // entry.
            if (isNodeExtensionSubfolder)
            {
                todoCol.Add(MetaDataInstanceWith4Params(newNG, "LeafPath", new PathHelper().Combine(parentFolder.LeafPath, folderName), 3L));
                todoCol.Add(MetaDataInstanceWith4Params(newNG, "IsSubFolder", "true", 4L));
            }
            else
            {
                todoCol.Add(MetaDataInstanceWith4Params(newNG, "LeafPath", parentFolder.LeafPath, 3L));
            }

            // Level is the parent's Level metadata plus one, or 0 when the parent has none.
            // Example: parent level "1" gives "2". A parent level that is not an integer makes
            // Convert.ToInt32 throw.
            int level = 0;

            string parentLevel = (parentFolder.NodeGroup.Properties as MetaDataCollection).GetMetaDataValue(NodeExtensionVariableObject.Level);
            if (!StringHelper.IsNullOrEmpty(parentLevel))
            {
                level = Convert.ToInt32(parentLevel) + 1;
            }

            todoCol.Add(MetaDataInstanceWith4Params(newNG, NodeExtensionVariableObject.Level, level.ToString(), 5L));

            newNG.Properties = todoCol;

            // The group is stored in the database before it is added to the parent's in-memory
            // collection.
            newNG.InsertDb();

            //Audit Trail
            string auditTrailValue = string.IsNullOrEmpty(folderName) ? string.Format("'{0}'", title) : string.Format("'{0}'/'{1}'", title, folderName);
            // The audit entry records the new title and the parent folder's full title against the
            // parent folder's ID.
            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(parentFolder.ID, 3, "AuditTrail.Folder.NodeExtensionCreated.2", new string[] { title, parentFolder.FullTitle }));

            NodeGroupCollection col = newNG.ParentGroup.NodeGroups as NodeGroupCollection;

            // The group is added only when the parent's collection is a NodeGroupCollection;
            // RefreshRelation on the parent runs either way.
            if (col != null)
                col.Add(newNG);

            newNG.ParentGroup.RefreshRelation();
            return newNG;
        }

        /// <summary>
        /// creates a nodegroup for NodeExtension under the given parent node group, copying the metadata of the sub folder.
        /// </summary>
        /// <param name="parentNodeGroup">Node group under which the NodeExtension is created.</param>
        /// <param name="subFolder">Folder whose NodeExtension metadata is copied.</param>
        /// <param name="templateNodeID">Template node id of the parent folder.</param>  
        /// <returns>created or existing node group</returns>
        public virtual INodeGroup CreateNodeExtension(INodeGroup parentNodeGroup, IFolderObject subFolder, string templateNodeID)
        {

            // Unlike the other overload, an existing sibling with the same title, folder name and
            // parent template node is returned instead of null, and Level is copied from the
            // source instead of incremented.
            INodeGroup subNodeGroup = subFolder.NodeGroup;
            MetaDataCollection sourceMetaData = subNodeGroup.Properties as MetaDataCollection;
            ILoginService loginService = GetServiceHelper().LoginService;

            string title = sourceMetaData.GetMetaDataValue(NodeExtensionVariableObject.Title);
            string folderName = sourceMetaData.GetMetaDataValue(NodeExtensionVariableObject.FolderName);


            // The duplicate test compares with the source group's ParentTemplateNodeId, not
            // templateNodeID, and looks at every child group rather than only node extensions.
            foreach (INodeGroup nodegroup in parentNodeGroup.NodeGroups)
            {
                string ngTitle = (nodegroup.Properties as MetaDataCollection).GetMetaDataValue(NodeExtensionVariableObject.Title);
                string ngFolderName = (nodegroup.Properties as MetaDataCollection).GetMetaDataValue(NodeExtensionVariableObject.FolderName);

                if (StringHelper.Equals(subNodeGroup.DataModel.ParentTemplateNodeId, nodegroup.DataModel.ParentTemplateNodeId))
                {
                    if (StringHelper.Equals(title, ngTitle) && StringHelper.Equals(folderName, ngFolderName))
                    {
                        return nodegroup;
                    }
                }
            }

            // A non-empty folder name marks the copy as a subfolder, which adds the IsSubFolder
            // entry below.
            bool isSubFolder = false;

            if (!StringHelper.IsNullOrEmpty(folderName))
            {
                isSubFolder = true;
            }

            //Create and set the Nodegroup
            INodeGroup subSourceNG = NodeGroupInstance();
            //// New Added for NodeGroup - "PARENT GROUP DOES NOT APPEAR IN NODE GROUPS".
            subSourceNG.OwnerSubmission = parentNodeGroup.OwnerSubmission;
            subSourceNG.ParentGroup = parentNodeGroup;
            subSourceNG.DataModel.ParentTemplateNodeId = templateNodeID;

            //create ng for NodeExtension and assign SortOrder in same level.
            double sortOrder = 0;
            // Here siblings are recognised by template type "NODE EXTENSION" under templateNodeID;
            // the leaves of parentNodeGroup also raise the maximum, and the new sort order is one
            // above it.
            if (subSourceNG.ParentGroup.NodeGroups != null)
            {
                foreach (INodeGroup childNG in subSourceNG.ParentGroup.NodeGroups)
                {
                    if (childNG.DataModel.ParentTemplateNodeId != templateNodeID || childNG.Template.Type != "NODE EXTENSION")
                    {
                        continue;
                    }

                    if (childNG.DataModel.SortOrder > sortOrder)
                        sortOrder = (double)childNG.DataModel.SortOrder;
                }
            }
            foreach (ILeafObject leaf in parentNodeGroup.Leaves)
            {
                if (leaf.SortOrder > sortOrder)
                {
                    sortOrder = leaf.SortOrder;
                }
            }

            subSourceNG.DataModel.SortOrder = sortOrder + 1;

            //create ng for NodeExtension
            subSourceNG.Template = GetEctdTemplateService().GetNodeExtensionTemplate();
            if (subSourceNG.Template == null)
            {
                return null;
            }

            //getting and setting metadata
            MetaDataCollection todoCol = (MetaDataCollection)subSourceNG.Properties;
            todoCol.Add(MetaDataInstanceWith4Params(subSourceNG, NodeExtensionVariableObject.Title, title, 1L));

            // The formatted name is used both for the FolderName entry and for the audit title.
            folderName = new Common.Core.Logic.Helper.DmsDocumentHelper().FormatTitle(folderName, folderName.Length, false);


            todoCol.Add(MetaDataInstanceWith4Params(subSourceNG, NodeExtensionVariableObject.FolderName, folderName, 2L));

            // The source group's own LeafPath metadata wins; the folder's LeafPath property is the
            // fallback.
            string sourceLeafPath = (subNodeGroup.Properties as MetaDataCollection).GetMetaDataValue(NodeExtensionVariableObject.LeafPath);
            if (StringHelper.IsNullOrEmpty(sourceLeafPath))
            {
                sourceLeafPath = subFolder.LeafPath;
            }

            todoCol.Add(MetaDataInstanceWith4Params(subSourceNG, NodeExtensionVariableObject.LeafPath, sourceLeafPath, 3L));

            if (isSubFolder)
            {
                todoCol.Add(MetaDataInstanceWith4Params(subSourceNG, NodeExtensionVariableObject.IsSubFolder, "true", 4L));
            }


            string level = sourceMetaData.GetMetaDataValue(NodeExtensionVariableObject.Level);
            todoCol.Add(MetaDataInstanceWith4Params(subSourceNG, NodeExtensionVariableObject.Level, level, 5L));

            subSourceNG.InsertDb();

            string nodeExtensionTitle = string.Format("'{0}'/'{1}'", title, folderName);

            // For a subfolder the audit path drops its last segment. Example: leaf path
            // "m5/53/study-a" with folder name "study-a" becomes "m5/53".
            string nodeExtensionPath = sourceLeafPath;
            if (isSubFolder && nodeExtensionPath.EndsWith(folderName))
            {
                nodeExtensionPath = nodeExtensionPath.Substring(0, nodeExtensionPath.LastIndexOf('/'));
            }

            // The parent folder object is looked up from the node group ID and template node id
            // only to give the audit entry its folder ID.
            IFolderObject parentFolderObj = FolderObjectInstance();

            parentFolderObj = parentFolderObj.GetFolderObjectFromNodeGroup(parentNodeGroup.ID, templateNodeID);

            GetServiceHelper().AuditTrailService.Audit(new TrsHistory(parentFolderObj.ID, 3, "AuditTrail.Folder.NodeExtensionCreated.2", new string[] { nodeExtensionTitle, nodeExtensionPath }));

            // The new group is appended to the parent's collection, which is assigned back before
            // the relation is refreshed.
            NodeGroupCollection col = subSourceNG.ParentGroup.NodeGroups as NodeGroupCollection;

            col.Add(subSourceNG);
            subSourceNG.ParentGroup.NodeGroups = col;
            subSourceNG.ParentGroup.RefreshRelation();

            return subSourceNG;
        }

        /// <summary>
        /// Always false in this class.
        /// </summary>
        public virtual bool IsValidToUpdateSuffixNumber(INodeGroup ng)
        {
            bool isValidToUpdate = false;

            return isValidToUpdate;
        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        public virtual void UpdateProductSuffixNumber(INodeGroup ng, bool dragdrop)
        {

        }

        /// <summary>
        /// Does nothing in this class.
        /// </summary>
        public virtual void UpdateProductSuffixNumber(NodeGroupCollection ichProductNodeGroups, INodeGroup ng, string suffixNumber)
        {

        }

        /// <summary>
        /// Returns a new empty collection in this class.
        /// </summary>
        public virtual LeafObjectCollection GetProductLeafs(INodeGroup ng)
        {
            LeafObjectCollection allLeafs = new LeafObjectCollection();

            return allLeafs;
        }

        /// <summary>
        /// Formats zero with two digits, so the result is always "00" here.
        /// </summary>
        public virtual string GetSuffixNumber(ISubmission submission, string productName, string dosageForm, string dosageStrength)
        {
            return (0).ToString("00");
        }

        /// <summary>
        /// Always empty in this class.
        /// </summary>
        public virtual string GetSuffixNumber(INodeGroup ng)
        {
            return string.Empty;
        }

        /// <summary>
        /// Metadata may be updated only when all affected folders are in Standard status: for each
        /// node group, every folder its root folder finds for the group's parent template node id,
        /// with all descendants, and then every leaf directly in each root folder. An empty
        /// collection gives true.
        /// </summary>
        public virtual bool CanUpdateMetadata(NodeGroupCollection nodeGroups)
        {
            foreach (INodeGroup nodeGroup in nodeGroups)
            {
                IFolderObject[] foldersD = nodeGroup.RootFolder.FindFolders(nodeGroup.DataModel.ParentTemplateNodeId);
                foreach (IFolderObject folder in foldersD)
                {
                    if (folder.FolderNodeStatus != FolderStatus.Standard)
                    {
                        return false;
                    }
                    bool canUpdate = RecCanUpdateMetadata(folder);

                    if (!canUpdate)
                    {
                        return false;
                    }
                }
            }

            foreach (INodeGroup nodeGroup in nodeGroups)
            {
                foreach (ILeafObject leaf in nodeGroup.RootFolder.Leaves)
                {
                    if (leaf.LeafNodeStatus != LeafStatus.Standard)
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Depth-first: false as soon as this folder or any descendant is not Standard; a Standard
        /// folder without subfolders gives true.
        /// </summary>
        protected virtual bool RecCanUpdateMetadata(IFolderObject folder)
        {
            bool canUpdate = true;
            if (folder.FolderNodeStatus != FolderStatus.Standard)
                return false;

            foreach (IFolderObject subFolder in folder.SubFolders)
            {
                canUpdate = RecCanUpdateMetadata(subFolder);
                if (!canUpdate)
                {
                    break;
                }
            }
            return canUpdate;
        }

        /// <summary>
        /// Reads the FilePathLength entry for the template. Returns -1 when the entry is absent,
        /// empty or not an integer, since a parse failure is swallowed. Example: " 180 " is trimmed
        /// and gives 180.
        /// </summary>
        public virtual int GetMaxHrefLengthFromConfig(string templateName)
        {
            IConfig config = GetReadOnlyConfig("FilePathLength", templateName);
            int maxHrefLength = -1;
            if (config != null)
            {
                string configValue = config.StringValue;
                if (configValue != null && configValue != string.Empty)
                {
                    try
                    {
                        maxHrefLength = Convert.ToInt32(configValue.Trim());
                    }
                    catch { }
                }
            }
            return maxHrefLength;
        }

        /// <summary>
        /// Returns a new empty collection in this class.
        /// </summary>
        public virtual NodeGroupCollection GetAppendixNodeGroups(ISubmission submission, string product, string dosageForm,
                                                                        string dosageStrength, string manufacturer)
        {
            NodeGroupCollection appendixNGC = new NodeGroupCollection();

            return appendixNGC;
        }

        /// <summary>
        /// Returns a new empty collection in this class.
        /// </summary>
        public virtual NodeGroupCollection GetAppendixNodeGroups(ISubmission submission, string substance, string manufacturer)
        {
            NodeGroupCollection appendixNGC = new NodeGroupCollection();

            return appendixNGC;
        }
        /// <summary>
        ///  Check whether 3.2.x section node group is present in selected nodes.
        /// </summary>
        /// <param name="ngCol">NodeGroup collection</param>
        /// <returns>true if found atleast one metadata</returns>
        public virtual bool Contains32axSectionNodeGroups(NodeGroupCollection ngCol)
        {
            // Always false in this class.
            bool isMetadata = false;
            return isMetadata;
        }

        /// <summary>
        /// Splits the named appSettings value on commas: element 0 is the location and element 1
        /// the folder suffix MoveFile uses. Example: "default,deleted" gives ["default","deleted"],
        /// and "X" gives ["X", null]. A value starting with a comma is kept whole in element 0.
        /// Returns null when the setting is missing or empty.
        /// </summary>
        public virtual string[] GetDefaultMovedLocation(string config)
        {
            string[] mlDetails = new string[2];
            string movedLocation = ConfigurationManager.AppSettings[config];
            if (!StringHelper.IsNullOrEmpty(movedLocation))
            {
                if (movedLocation.IndexOf(",") > 0)
                {
                    mlDetails = movedLocation.Split(',');
                }
                else
                {
                    mlDetails[0] = movedLocation;
                }
                return mlDetails;
            }
            else
                return null;
        }

        /// <summary>
        /// Relocates the document behind a leaf in up to two steps driven by appSettings. With
        /// MovedLocationForCopy set, an external leaf's source document is moved and audited as
        /// "Copy". With MovedLocationForCompile set and a submission destination present, the
        /// compiled document is deleted or moved and audited as "Compile Output". Returns false
        /// with errmsg on a failed move or an exception; a document that cannot be found does not
        /// stop the method.
        /// </summary>
        public virtual bool MoveFileToConfiguredLocation(ILeafObject leaf, out string errmsg)
        {
            ILoginService loginService = GetServiceHelper().LoginService;
            PathHelper pathHelper = new PathHelper();
            errmsg = string.Empty;

            try
            {
                // Non-study leaves without a file object, and unsent leaves, are left alone and
                // reported as false.
                if (!IsLeafValidToMove(leaf))
                {
                    return false;
                }

                string startPath = string.Empty;

                #region Moving Cut copy Files
                string[] mlDetails = GetDefaultMovedLocation("MovedLocationForCopy");

                if (mlDetails != null)
                {
                    // Only externally located leaves take part in the copy step; their source is
                    // read from volume plus initial ID.
                    if (leaf.FileLocator == FileLocator.External)
                    {
                        string destination = GetDestinationLocation(leaf, mlDetails);
                        DmsFile file = GetSourceDmsDocument(leaf, true, out errmsg);
                        if (file != null)
                        {
                            if (MoveFile(leaf, destination, file, mlDetails, out errmsg))
                            {
                                if (leaf.LeafType == LeafType.Study)
                                {
                                    // Audit start path: a study leaf uses the submission
                                    // destination, any other leaf the directory of volume plus
                                    // initial ID.
                                    startPath = leaf.Submission.Destination;
                                }
                                else
                                {
                                    startPath = Path.Combine(leaf.FileObject.Volume, leaf.FileObject.InitialID);
                                    startPath = Path.GetDirectoryName(startPath);
                                }

                                // Example: application "App1" with an empty suffix gives the
                                // folder "App1_deleted"; the expected path is
                                // destination/App1_deleted/<submission>/<href directory>,
                                // canonicalized and lowercased for the audit.
                                string movedFolder = StringHelper.IsNullOrEmpty(mlDetails[1]) ? "deleted" : mlDetails[1].Trim();
                                string destAppName = string.Format("{0}_{1}", leaf.Submission.Application.Name, movedFolder);
                                string expectedPath = Path.Combine(string.Format("{0}/{1}/{2}", destination, destAppName, leaf.Submission.Name), pathHelper.GetDirectoryName(leaf.HRef));
                                expectedPath = pathHelper.Canonicalize(expectedPath, false);

                                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(leaf.ID, 4, "AuditTrail.Moved.DeletedFile.4", new string[] { "Copy", Path.GetFileName(leaf.HRef), startPath.ToLower(), expectedPath.ToLower() }));
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                #endregion

                #region Moving Deleted/Replaced/Lifecycle Files
                string[] movedDetails = GetDefaultMovedLocation("MovedLocationForCompile");

                if (movedDetails != null)
                {
                    //update the code to support the configration where delete should not be moved to the move application, instead the leaf has to deleted

                    bool isEnabledDisableMoveFileToDeleteFolder = Convert.ToBoolean(ConfigurationManager.AppSettings.Get("DisableMoveFileToDeleteFolder"));
                    // The flag is read with Convert.ToBoolean: a missing setting reads as false,
                    // while a value that is not a boolean throws and the outer catch returns
                    // false.
                    if (isEnabledDisableMoveFileToDeleteFolder)
                    {
                        // In delete mode the file is removed from the submission destination and
                        // the deletion's result is returned at once; without a destination nothing
                        // is done and true is returned. If the document is not found, control
                        // carries on into the move branch below.
                        if (!StringHelper.IsNullOrEmpty(leaf.Submission.Destination))
                        {
                            DmsFile file = GetSourceDmsDocument(leaf, false, out errmsg);
                            if (file != null)
                            {
                                string destination = leaf.Submission.Destination;
                                return DeleteFileNotMoveFile(leaf, destination, file, out errmsg);
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }

                    if (!StringHelper.IsNullOrEmpty(leaf.Submission.Destination))
                    {
                        // A location of "default", in any case, means the submission destination
                        // itself.
                        string destination = movedDetails[0].ToString();
                        if (StringHelper.Equals(destination, "default", true))
                        {
                            destination = leaf.Submission.Destination;
                        }

                        DmsFile file = GetSourceDmsDocument(leaf, false, out errmsg);
                        if (file != null)
                        {
                            if (MoveFile(leaf, destination, file, movedDetails, out errmsg))
                            {
                                // The audit start path is destination/application/submission plus
                                // the href directory; the expected path swaps the application name
                                // for <application>_<suffix> under the chosen destination.
                                string leafRelativeHref = Path.GetDirectoryName(leaf.HRef);
                                string sourceAppName = leaf.Submission.Application.Name;

                                startPath = Path.Combine(string.Format("{0}/{1}/{2}", leaf.Submission.Destination, sourceAppName, leaf.Submission.Name), leafRelativeHref);
                                startPath = pathHelper.Canonicalize(startPath, false);

                                string movedFolder = StringHelper.IsNullOrEmpty(movedDetails[1]) ? "deleted" : movedDetails[1].Trim();
                                sourceAppName = string.Format("{0}_{1}", sourceAppName, movedFolder);
                                string expectedPath = Path.Combine(string.Format("{0}/{1}/{2}", destination, sourceAppName, leaf.Submission.Name), leafRelativeHref);
                                expectedPath = pathHelper.Canonicalize(expectedPath, false);

                                GetServiceHelper().AuditTrailService.Audit(new TrsHistory(leaf.ID, 4, "AuditTrail.Moved.DeletedFile.4", new string[] { "Compile Output", Path.GetFileName(leaf.HRef), startPath.ToLower(), expectedPath.ToLower() }));
                            }
                            else
                            {
                                return false;
                            }
                        }
                    }
                }
                #endregion

                return true;
            }
            catch (Exception ex)
            {
                // Any exception in either step ends the method with false and its message in
                // errmsg.
                Log.Error(ex);
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Checks if the leaf is valid to move.
        /// </summary>
        /// <param name="leaf"></param>
        /// <returns></returns>
        protected virtual bool IsLeafValidToMove(ILeafObject leaf)
        {
            // Study leaves are always movable; other leaves need a file object and must not be of
            // type UnSent.
            if (leaf.LeafType != LeafType.Study && (leaf.FileObject == null || leaf.LeafType == LeafType.UnSent))
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Resolves configs[0]: any value other than "default" is returned as given. For "default",
        /// a study leaf uses the submission destination, and any other leaf its volume combined
        /// with the part of the lowercased initial ID before the first occurrence of the lowercased
        /// application name.
        /// </summary>
        protected virtual string GetDestinationLocation(ILeafObject leaf, string[] configs)
        {
            string destination = configs[0].ToString();

            if (StringHelper.Equals(destination, "default", true))
            {
                if (leaf.LeafType != LeafType.Study)
                {
                    string appName = leaf.Submission.Application.Name;
                    string volume = leaf.FileObject.Volume;
                    string initialID = leaf.FileObject.InitialID;

                    string configFilePath = string.Empty;
                    initialID = initialID.ToLower();
                    appName = appName.ToLower();

                    // Example: initial ID "Ectd/App1/0001/m1/a.pdf" with application "App1" finds
                    // "app1" at 5, so the prefix "ectd/" is combined with the volume; if the name
                    // does not occur, an empty prefix is combined with it.
                    int pos = initialID.IndexOf(appName);
                    if (pos >= 0)
                    {
                        configFilePath = initialID.Substring(0, pos);
                    }
                    destination = new PathHelper().Combine(volume, configFilePath);
                }
                else
                {
                    destination = leaf.Submission.Destination;
                }
            }

            return destination;
        }

        /// <summary>
        /// Locates the DMS file for a leaf. With copy the full name is volume plus initial ID;
        /// otherwise it is destination/application/submission/href, canonicalized, and study leaves
        /// always take this second form. Returns null when a non-study leaf has no file object, the
        /// volume cannot be found or logged into, or an exception occurs, which also sets errmsg.
        /// </summary>
        public virtual DmsFile GetSourceDmsDocument(ILeafObject leaf, bool copy, out string errmsg)
        {
            errmsg = string.Empty;

            bool isStudy = false;

            PathHelper pathHelper = new PathHelper();

            if (leaf.LeafType == LeafType.Study)
            {
                isStudy = true;
                copy = false;
            }

            if (leaf.FileObject == null && !isStudy)
            {
                return null;
            }

            string fileInitialID = string.Empty;

            if (copy)
            {
                fileInitialID = Path.Combine(leaf.FileObject.Volume, leaf.FileObject.InitialID);
            }
            else
            {
                fileInitialID = string.Format("{0}/{1}/{2}/{3}", leaf.Submission.Destination, leaf.Submission.Application.Name, leaf.Submission.Name, leaf.HRef);
                fileInitialID = pathHelper.Canonicalize(fileInitialID, false);
            }


            try
            {
                string volumeName = string.Empty;
                string serverName = string.Empty;
                string encodedPath = string.Empty;
                DmsVolume vol;

                // Each repository session is wrapped in a DMS timer for logging and disposed at
                // the end of its using block.
                using (LogTimerFactory.DMSTimer(Log, nameof(GetSourceDmsDocument)))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        // The full name is split into server, volume and encoded path; the server
                        // name picks the driver endpoint used to open the volume.
                        repo.SplitFullName(fileInitialID, out serverName, out volumeName, out encodedPath);
                        string driverServiceEndPoint = GetServiceHelper().DmsManager.GetDriverServiceEndpoint(serverName);
                        vol = repo.GetVolume(driverServiceEndPoint, volumeName);
                    }
                }

                // Login happens between the two repository sessions; the file lookup runs in a new
                // session afterwards.
                if ((vol != null) && GetServiceHelper().DmsManager.LoginProcedure(vol))
                {
                    using (LogTimerFactory.DMSTimer(Log, nameof(GetSourceDmsDocument)))
                    {
                        using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                        {
                            string mimeType = string.Empty;

                            // Without a DMS rendition the MIME type is the full name's extension
                            // without its dot, for example "pdf" from ".../a.pdf".
                            if (leaf.DmsRendition == null)
                            {
                                mimeType = pathHelper.GetExtension(fileInitialID).Replace(".", string.Empty);
                            }
                            else
                            {
                                mimeType = Convert.ToString(leaf.DmsRendition.ContentType);
                            }
                            return repo.VolumeGetDmsFileFromPath(vol, encodedPath, mimeType); //encodedPath- hrefPath of the leaf, mimetype- extension of hrefPath.
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                errmsg = ex.Message;
            }
            return null;
        }

        /// <summary>
        /// Allowed when the DMS manager reports the path's server as supported, or when the server
        /// name appears in the SupportedDMSToMove list, compared ignoring case. Exceptions are
        /// logged and turned into false with a message naming the path.
        /// </summary>
        protected virtual bool IsDMSSupportedToMove(string path, out string errmsg)
        {
            errmsg = string.Empty;
            try
            {
                string volumeName = string.Empty;
                string serverName = string.Empty;
                string encodedPath = string.Empty;

                using (LogTimerFactory.DMSTimer(Log, nameof(IsDMSSupportedToMove)))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        repo.SplitFullName(path, out serverName, out volumeName, out encodedPath);

                        bool isDMSSupported = GetServiceHelper().DmsManager.IsSupportedToMove(serverName);
                        if (isDMSSupported)
                        {
                            return true;
                        }

                        string[] arrDmsCategory = GetSupportedDMSList();
                        if (arrDmsCategory == null)
                        {
                            return false;
                        }

                        foreach (string dmsCategory in arrDmsCategory)
                        {
                            if (StringHelper.Equals(dmsCategory, serverName, true))
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                errmsg = string.Format("Please check the Configuration Path '{0}'.", path);
                return false;
            }
        }

        /// <summary>
        /// Returns the comma-split SupportedDMSToMove setting, or null when it is missing or empty;
        /// entries are not trimmed.
        /// </summary>
        protected virtual string[] GetSupportedDMSList()
        {
            string supportedDMSCategory = ConfigurationManager.AppSettings["SupportedDMSToMove"];

            if (!StringHelper.IsNullOrEmpty(supportedDMSCategory))
            {
                string[] arrDMS = supportedDMSCategory.Split(',');

                return arrDMS;
            }
            else
                return null;
        }

        /// <summary>
        /// Creates the folder structure at the configured location and moves the file there.
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="location"></param>
        /// <param name="sourceDmsFile"></param>
        /// <param name="errmsg"></param>
        protected virtual bool MoveFile(ILeafObject leaf, string location, DmsFile sourceDmsFile, string[] configs, out string errmsg)
        {
            errmsg = string.Empty;

            // The destination must pass IsDMSSupportedToMove before anything is created; its
            // message is passed through in errmsg.
            if (!IsDMSSupportedToMove(location, out errmsg))
            {
                return false;
            }

            try
            {
                PathHelper pathHelper = new PathHelper();
                string subAppName = leaf.Submission.Application.Name;
                string appName = leaf.Submission.Application.Name;

                string submissionName = leaf.Submission.Name;
                string leafRelativeHref = pathHelper.GetDirectoryName(leaf.HRef);
                string fileName = pathHelper.GetFileName(leaf.HRef);
                string mimeType = string.Empty;

                // configs[1] is the folder suffix, with "deleted" used when it is empty; it is
                // appended to the application name to form the top folder, for example
                // "App1_deleted".
                string folderDeleted = configs[1];

                if (leaf.LeafType == LeafType.Study)
                {
                    mimeType = pathHelper.GetExtension(leaf.HRef).Replace(".", string.Empty);
                }
                else
                {
                    mimeType = leaf.DmsRendition?.ContentType;
                }

                if (StringHelper.IsNullOrEmpty(folderDeleted))
                {
                    folderDeleted = "deleted";
                }
                subAppName = string.Format("{0}_{1}", subAppName, folderDeleted.Trim());

                string volumeName = string.Empty;
                string serverName = string.Empty;
                string destPath = string.Empty;
                DmsVolume destVol;

                using (LogTimerFactory.DMSTimer(Log, nameof(MoveFile)))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        repo.SplitFullName(location, out serverName, out volumeName, out destPath);
                        string driverServiceEndpoint = GetServiceHelper().DmsManager.GetDriverServiceEndpoint(serverName);
                        destVol = repo.GetVolume(driverServiceEndpoint, volumeName);
                    }
                }

                // Folder chain built on the destination volume: root, then the configured path,
                // then <application>_<suffix>, then the submission name, then each segment of the
                // href directory.
                if (destVol != null && GetServiceHelper().DmsManager.LoginProcedure(destVol, location))
                {
                    using (LogTimerFactory.DMSTimer(Log, nameof(MoveFile)))
                    {
                        using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                        {
                            DmsFolder folder = repo.VolumeGetRootFolder(destVol);

                            DmsFolder oEctdFolder = repo.FolderCreateFolderWithNativeType(folder, destPath, string.Empty);
                            DmsFolder appNameFolder = repo.FolderCreateFolder(oEctdFolder, subAppName);
                            DmsFolder submissionNameFolder = repo.FolderCreateFolder(appNameFolder, submissionName);
                            string[] paths = leafRelativeHref.Split('/');

                            foreach (string path in paths)
                            {
                                submissionNameFolder = repo.FolderCreateFolder(submissionNameFolder, path);
                            }

                            // The file is moved with version label "1.0"; a null result is
                            // reported as a move failure.
                            DmsFile dmsFile = GetServiceHelper().DmsManager.Move(sourceDmsFile, submissionNameFolder, "1.0");
                            if (dmsFile == null)
                            {
                                errmsg = string.Format("There is a problem in moving file '{0}' to configured location '{1}'.", fileName, location);
                                return false;
                            }

                            // After a successful move, the source's parent folder and any
                            // ancestors left empty are pruned, stopping at
                            // destination\application\submission.
                            DmsFolder sourceFolder = repo.ObjectGetParent(sourceDmsFile) as DmsFolder;
                            if (sourceFolder != null)
                            {
                                CascadeFolderDelete(sourceFolder, string.Format("{0}\\{1}\\{2}", leaf.Submission.Destination, appName, submissionName));
                            }
                        }
                    }
                }
                else
                {
                    errmsg = string.Format("Please check the location '{0}'", location);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Delete the selected dmsFolder and its parent folder which is not having subfolder
        /// </summary>
        /// <param name="dmsFolder">dmsFolder</param>
        public virtual void CascadeFolderDelete(DmsFolder dmsFolder, string appPath)
        {
            // Stop condition: the folder path ends, ignoring case, with appPath plus a backslash,
            // so the submission folder and everything above it are kept.
            if (dmsFolder.FullPath.ToLower().EndsWith(appPath.ToLower() + "\\"))
            {
                return;
            }
            else
            {
                try
                {
                    using (LogTimerFactory.DMSTimer(Log, nameof(CascadeFolderDelete)))
                    {
                        using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                        {
                            // An empty folder is deleted and the walk moves on to its parent; the
                            // first folder that still has children ends the walk.
                            int cntChildren = repo.FolderGetChildren(dmsFolder).Count;

                            if (cntChildren == 0)
                            {
                                repo.VolumeDeleteWithCascade(dmsFolder.Volume, dmsFolder, false);
                            }
                            else if (cntChildren > 0)
                            {
                                return;
                            }

                            DmsFolder parentFolder = repo.ObjectGetParent(dmsFolder) as DmsFolder;
                            if (parentFolder != null)
                            {
                                CascadeFolderDelete(parentFolder, appPath);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and rethrown, so MoveFile and DeleteFileNotMoveFile meet
                    // them in their own catch blocks and return false.
                    if (Log.IsErrorEnabled) Log.Error("methodname threw exception: ", ex);

                    throw;
                }
            }
        }

        /// <summary>
        /// The resource ID "validate.metadata.allowampersand", in any case, uses a built-in pattern
        /// whose free-text parts exclude &lt;, &gt;, single and double quotes; any other ID fetches
        /// its pattern from the resource service. The Validator decides the result.
        /// </summary>
        public virtual bool IsMetadataValid(string inputValue, string resourceId)
        {
            string stringValidator = string.Empty;

            if (resourceId.ToLower() == "validate.metadata.allowampersand")
            {
                stringValidator = "^[\\p{Ll}\\p{Lu}\\p{Lt}\\p{Lo}\\p{Nd}\\p{Sk}\\p{Lm}]*([^<>'\"]*[\\p{Z}\\p{Ll}\\p{Lu}\\p{Lt}\\p{Lo}\\p{Nd}\\p{Sk}\\p{Lm}]+)*[^<>'\"]+";
            }
            else
            {
                stringValidator = GetValidationString(resourceId);
            }

            var validator = new Validator();
            bool isValid = validator.IsValid(inputValue, stringValidator);

            if (isValid)
                return true;

            return false;
        }

        /// <summary>
        ///  Gets the regular validation string for the passed string.
        /// </summary>
        /// <param name="validationResourceId">Resource ID</param>
        /// <returns>ValidationString</returns>
        public virtual string GetValidationString(string validationResourceId)
        {
            // The resource string for the ID is returned as the regular expression pattern.
            string validationSting = string.Empty;
            validationSting = GetServiceHelper().ResourceService.GetString(validationResourceId);
            return validationSting;
        }

        /// <summary>
        /// Loads the privileges XML from path; true only when a direct child of the
        /// MetadataPrivileges root is an "enable" element whose name attribute equals name and
        /// whose value attribute is "true", all ignoring case. A file that cannot be loaded gives
        /// false.
        /// </summary>
        public virtual bool CanEditMetadata(string path, string name)
        {
            XmlDocument metadataPrivilegeDoc = new XmlDocument();
            try
            {
                metadataPrivilegeDoc.Load(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return false;
            }

            XmlNode node = metadataPrivilegeDoc.SelectSingleNode("MetadataPrivileges");
            if (node != null)
            {
                foreach (XmlNode metadataVariableNode in node.ChildNodes)
                {
                    if (StringHelper.Equals(metadataVariableNode.Name, "enable", true)
                        && StringHelper.Equals(metadataVariableNode.Attributes.GetNamedItem("name").Value, name, true)
                        && StringHelper.Equals(metadataVariableNode.Attributes.GetNamedItem("value").Value, "true", true))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Check the configuration is enabled to move deleted leafs or not
        /// </summary>
        public virtual bool IsAllowMoveDeletedLeafNode()
        {
            // A missing or unparseable AllowMoveDeleteLeafNode setting allows the move; only an
            // explicit false, in any case, forbids it.
            try
            {
                string isAllowMoveDeleteLeafNode = ConfigurationManager.AppSettings["AllowMoveDeleteLeafNode"];
                if (bool.TryParse(isAllowMoveDeleteLeafNode, out bool value))
                    return value;
                else
                    return true;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Check whether the given metadata exists.
        /// </summary>
        public virtual bool IsMetadataExists(INodeGroup nodeGroup, string metadataVariable)
        {
            // True when the named metadata has a non-empty value on the node group.
            string metadataValue = (nodeGroup.Properties as MetaDataCollection).GetMetaDataValue(metadataVariable);
            if (!string.IsNullOrEmpty(metadataValue))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Add appendix metadata
        /// </summary>
        public virtual bool AddApendixMetadataFolder(INodeGroup nodeGroup, IMetaData metadata, ISummaryNode metadataNode)
        {
            // Always false in this class; nothing is added.
            return false;
        }
        #region ELNEREN
        /// <summary>
        /// Whether one study ID may have a study tagging file in several folders of a submission.
        /// That depends on the ELNEREN framework; by default a study ID is unique in its submission.
        /// </summary>
        public virtual bool IsDuplicateSTFsAllowed()
        {
            return false;
        }

        /// <summary>
        /// The document-content entry of one of the given studies that refers to the leaf, or
        /// null; the flag tells whether one was found. With delete the entry is taken out of its
        /// study.
        /// </summary>
        public virtual ILeafObject DocContentInElneren(ILeafObject leaf, bool delete, List<IElneren> listOfElneren, out bool elnerenFlag)
        {
            return DocContentInElneren(leaf, delete, listOfElneren, out elnerenFlag, out IElneren _);
        }

        /// <summary>
        /// As the overload above; also gives the study that holds the entry.
        /// </summary>
        public virtual ILeafObject DocContentInElneren(ILeafObject leaf, bool delete, List<IElneren> listOfElneren, out bool elnerenFlag, out IElneren elnerenLeafContainsDocContent)
        {
            // Outputs start as false and null, so every early return leaves them defined. A null
            // leaf or list gives null.
            elnerenFlag = false;
            elnerenLeafContainsDocContent = null;
            if (leaf == null || listOfElneren == null)
                return null;

            // The first study holding an entry that refers to leaf.ID wins; a null study in the
            // list yields no entries and is passed over.
            foreach (IElneren elneren in listOfElneren)
            {
                ILeafObject docContent = DocContents(elneren?.NodeGroup).FirstOrDefault(d => d.ReferenceLeafNodeKey == leaf.ID);
                if (docContent == null)
                    continue;

                elnerenFlag = true;
                elnerenLeafContainsDocContent = elneren;
                // Removal touches only the matching study, and the removed entry is still
                // returned.
                if (delete)
                    elneren.RemoveDocContent(docContent);
                return docContent;
            }
            return null;
        }

        /// <summary>
        /// The document-content entries of the study whose study leaf this is: the study is the
        /// node group under the leaf's folder that the leaf names as its own.
        /// </summary>
        public virtual System.Collections.IList GetElnerenDocContents(ILeafObject studyLeaf)
        {
            INodeGroup study = null;
            // A null anywhere along leaf, parent folder, node group or its children leaves study
            // null, which produces an empty list.
            var studies = studyLeaf?.ParentFolder?.NodeGroup?.NodeGroups;
            if (studies != null)
            {
                foreach (INodeGroup nodeGroup in studies)
                {
                    if (nodeGroup.ID == studyLeaf.NodeGroupKey)
                    {
                        study = nodeGroup;
                        break;
                    }
                }
            }
            return new System.Collections.ArrayList(DocContents(study).ToList());
        }

        /// <summary>
        /// Leaves of type DocContent under the study's root folder; an empty sequence when the
        /// study, its root folder or its leaf list is null.
        /// </summary>
        private static IEnumerable<ILeafObject> DocContents(INodeGroup study)
        {
            var leaves = study?.RootFolder?.GetLeafNodes();
            return leaves == null
                ? Enumerable.Empty<ILeafObject>()
                : leaves.Cast<ILeafObject>().Where(l => l.LeafType == LeafType.DocContent);
        }

        /// <summary>
        /// Check the lifecycle fro single leaf multiple links is allowed or not.
        /// </summary>
        /// <returns>false</returns>
        public virtual bool IsLifecycleAllowedWithMultipleLeafs()
        {
            // True only when the "Lifecycle With Multiple Leafs" entry for "Allowed" exists with
            // value "true".
            IConfig config = GetReadOnlyConfig("Lifecycle With Multiple Leafs", "Allowed");
            if ((config != null) && (StringHelper.Equals(config.StringValue, "true"))) return true; else return false;
        }

        /// <summary>
        /// Check for the track(lifecycle) move config.
        /// </summary>
        /// <param name="region">Region's parameter.</param>
        public virtual bool CanMoveLifeCycleLeaf(string region)
        {
            // Same two-step lookup as IsCopyPasteAllowedM1toM5: the "All" entry first, then the
            // entry for the region.
            IConfig config = GetReadOnlyConfig("Allow Move LifeCycle Leaf", "All");
            if ((config != null) && (StringHelper.Equals(config.StringValue, "true")))
            {
                return true;
            }
            else
            {
                config = GetReadOnlyConfig("Allow Move LifeCycle Leaf", region);
                if ((config != null) && (StringHelper.Equals(config.StringValue, "true")))
                    return true;
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// False for a null configuration, a missing key or a value bool.TryParse rejects;
        /// otherwise the parsed value.
        /// </summary>
        public virtual bool GetConfigurationBooleanValue(string key, System.Configuration.Configuration configuration)
        {
            if (configuration != null && configuration.AppSettings.Settings[key] != null)
            {
                bool value;
                if (bool.TryParse(configuration.AppSettings.Settings[key].Value, out value))
                {
                    return value;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the configuration value for the specified key.
        /// </summary>
        /// <param name="key">Name of the configuration key</param>
        /// <param name="configuration">Web or App Configuration</param>
        /// <returns>Returns the configuration value</returns>
        public virtual string GetConfigurationStringValue(string key, System.Configuration.Configuration configuration)
        {
            // Needs a non-null configuration; returns null when the key is absent.
            if (configuration.AppSettings.Settings[key] != null)
            {
                return configuration.AppSettings.Settings[key].Value;
            }
            return null;
        }

        public virtual string ResetHrefForProducts(ILeafObject leaf)
        {
            // Always empty in this class.
            string href = string.Empty;
            return href;
        }

        public virtual string ResetFolderPathForProducts(IFolderObject folder)
        {
            // Always empty in this class.
            string leafPath = string.Empty;
            return leafPath;
        }

        /// <summary>
        /// Example: a node extension titled "Study A" under a folder with template node id "m5-3-5"
        /// gives "m5-3-5/Study A"; any other folder gives just its template node id.
        /// </summary>
        public virtual string GetFolderNameForAuditTrail(IFolderObject folder)
        {
            string leafPath = string.Empty;
            if (folder.FolderType == FolderType.NodeExtension)
            {
                leafPath = folder.ParentFolder.TemplateNodeID + "/" + folder.FullTitle;
            }
            else
            {
                leafPath = folder.TemplateNodeID;
            }
            return leafPath;
        }

        /// <summary>
        /// Finds the folder in submission that corresponds to the folder holding sourceLeaf; a leaf
        /// inside a node extension is matched through its host folder first. Candidates share the
        /// host's template node id, have a leaf path, are not leaf-type folders, pass
        /// IsMetadataMatches and have the same full title ignoring case. Returns null when none
        /// qualifies or the leaf is null.
        /// </summary>
        public virtual IFolderObject GetValidCurrentFolder(ISubmission submission, ILeafObject sourceLeaf)
        {
            IFolderObject currentFolder = null;
            if (sourceLeaf == null)
                return currentFolder;

            IFolderObject sourceFolder = sourceLeaf.ParentFolder;
            IFolderObject subNodeExtensionFolder = null;
            bool isSourceFolderChild = false;

            if (sourceFolder.FolderType == FolderType.NodeExtension)
            {
                subNodeExtensionFolder = sourceFolder;
                sourceFolder = sourceFolder.ParentFolder;
                isSourceFolderChild = true;
            }

            IFolderObject[] destinationFolders = submission.FindFolders(sourceFolder.TemplateNodeID.ToString());

            foreach (IFolderObject destinationFolder in destinationFolders)
            {
                if (StringHelper.IsNullOrEmpty(destinationFolder.LeafPath))
                {
                    continue;
                }

                if (destinationFolder.FolderType == FolderType.Leaf)
                {
                    continue;
                }

                if (IsMetadataMatches(sourceFolder, destinationFolder))
                {
                    if (StringHelper.Equals(sourceFolder.FullTitle, destinationFolder.FullTitle, true))
                    {
                        // For a node-extension source, a same-level subfolder of the candidate
                        // with equal title and folder name is returned directly; a subfolder at
                        // another level is searched with RecValidNodeExtensionFolder.
                        if (isSourceFolderChild)
                        {
                            MetaDataCollection rootFolderMetadataCol = (MetaDataCollection)subNodeExtensionFolder.NodeGroup.Properties;
                            string sourceFolderTitle = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);
                            string sourceFolderName = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.FolderName);
                            string sourceFolderLevel = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Level);

                            foreach (IFolderObject subFolder in destinationFolder.SubFolders)
                            {
                                rootFolderMetadataCol = (MetaDataCollection)subFolder.NodeGroup.Properties;
                                string subFolderLevel = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Level);

                                if (StringHelper.Equals(sourceFolderLevel, subFolderLevel, true))
                                {
                                    string destinationFolderTitle = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.Title);
                                    string destinationFolderName = rootFolderMetadataCol.GetMetaDataValue(NodeExtensionVariableObject.FolderName);

                                    if (StringHelper.Equals(sourceFolderTitle, destinationFolderTitle) && StringHelper.Equals(sourceFolderName, destinationFolderName))
                                    {
                                        return subFolder; //current Folder
                                    }

                                }
                                else
                                {
                                    IFolderObject validFolder = RecValidNodeExtensionFolder(subNodeExtensionFolder, subFolder);
                                    if (validFolder != null)
                                    {
                                        return validFolder;
                                    }
                                }
                            }
                        }
                        else
                        {
                            return destinationFolder; //current Folder
                        }
                    }
                }
            }
            return null;
        }

        public virtual IFolderObject GetParentFolder(IFolderObject folder)
        {
            // Climbs past node-extension ancestors to the nearest ancestor that is not one.
            // Example: a folder whose parent and grandparent are node extensions and whose
            // great-grandparent is T returns T. The folder must have a parent.
            IFolderObject parentFolder = folder;
            if (parentFolder.ParentFolder.FolderType != FolderType.NodeExtension)
            {
                parentFolder = parentFolder.ParentFolder;
                return parentFolder;
            }
            else
            {
                parentFolder = GetParentFolder(parentFolder.ParentFolder);
                return parentFolder;
            }
        }

        public virtual IFolderObject GetParentFolderForAutoRename(IFolderObject folder)
        {
            // Like GetParentFolder, but also keeps climbing while the folder itself is a node
            // extension: for a node extension directly under template folder T, the result is T's
            // parent.
            IFolderObject parentFolder = folder;
            if (parentFolder.ParentFolder.FolderType != FolderType.NodeExtension && parentFolder.Type != FolderType.NodeExtension)
            {
                parentFolder = parentFolder.ParentFolder;
                return parentFolder;
            }
            else
            {
                parentFolder = GetParentFolderForAutoRename(parentFolder.ParentFolder);
                return parentFolder;
            }
        }

        /// <summary>
        /// gets the max href length
        /// uses the value configured for the template if any, otherwise 230,
        /// and subtracts a buffer of 5
        /// </summary>
        /// <returns></returns>
        public virtual int GetMaxHrefLength(string templateName)
        {
            // Example: no valid config gives 230 - 5 = 225, and a configured 180 gives 175. A
            // configured 0 or negative value falls back to 230.
            int maxHrefLength = 230;
            int configVal = GetMaxHrefLengthFromConfig(templateName);
            if (configVal > 0)
            {
                maxHrefLength = configVal;
            }
            return maxHrefLength - 5;
        }

        /// <summary>
        /// checks is the max length guideline is a region 
        /// or to be enforced across
        /// </summary>
        /// <returns></returns>
        public virtual bool IsRegionMaxLengthGuideline(string templateName)
        {
            // True only when a positive FilePathLength is configured for the template.
            int configVal = GetMaxHrefLengthFromConfig(templateName);
            return configVal > 0;
        }

        public virtual bool UpdateICHProductSuffixNumber(ISubmission submission)
        {
            // Always false in this class.
            bool isIchProduct = false;

            return isIchProduct;
        }
        #endregion

        /// <summary>
        /// Gets the configuration value for the specified key.
        /// </summary>
        /// <param name="key">Name of the configuration key</param>
        /// <param name="configuration">Web or App Configuration</param>
        /// <returns>Returns the configuration value</returns>
        public string GetConfigurationByKey(System.Configuration.Configuration configuration, string key)
        {
            // A null configuration or a missing key gives null.
            return configuration?.AppSettings.Settings[key]?.Value;
        }
        /// <summary>
        /// Parses SupportLanguageCode, a comma list of Name:code pairs, into Language items sorted
        /// by name; the pair None:none becomes an empty item placed first. Example:
        /// "German:de,None:none,English:en" gives [empty, "English (en)", "German (de)"]. An item
        /// without a colon uses itself as both name and code. A missing setting, a repeated name
        /// that makes ToDictionary throw, or any other failure returns null.
        /// </summary>
        public List<Language> GetSupportLanguageCode(System.Configuration.Configuration configuration)
        {
            try
            {
                var langCodeString = configuration?.AppSettings.Settings["SupportLanguageCode"]?.Value;
                if (langCodeString == null)
                {
                    return null;
                }
                var langCodeDict = langCodeString.Split(',').ToDictionary(k => k.Split(':').First(), v => v.Split(':').Last());
                var lstLang = new List<Language>();
                foreach (var item in langCodeDict.OrderBy(x => x.Key))
                {
                    var langOption = new Language();
                    if (item.Key == "None" && item.Value == "none")
                    {
                        lstLang.Insert(0, langOption);
                    }
                    else
                    {
                        langOption.Name = string.Format("{0} ({1})", item.Key, item.Value);
                        langOption.Code = item.Value;
                        lstLang.Add(langOption);
                    }
                }
                return lstLang;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
            
        }
        /// <summary>
        /// Comma-split SupportLanguageCodeSection entries, not trimmed; null when the setting is
        /// missing or empty.
        /// </summary>
        public List<string> GetSupportLanguageCodeForSection(System.Configuration.Configuration configuration)
        {
            try
            {
                var supportedLang = configuration?.AppSettings.Settings["SupportLanguageCodeSection"]?.Value;
                if (string.IsNullOrEmpty(supportedLang)) return null;
                return supportedLang.Split(',').ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Deletes the file at the location instead of moving it, and removes emptied folders
        /// </summary>
        /// <param name="leaf"></param>
        /// <param name="location"></param>
        /// <param name="sourceDmsFile"></param>
        /// <param name="errmsg"></param>
        protected virtual bool DeleteFileNotMoveFile(ILeafObject leaf, string location, DmsFile sourceDmsFile, out string errmsg)
        {
            // Deletes sourceDmsFile from the volume at location, then prunes emptied parent
            // folders up to destination\application\submission. Returns false with a message when
            // the volume cannot be found or logged into, or when an exception occurs.
            errmsg = string.Empty;

            try
            {
                string sourceAppName = leaf.Submission.Application.Name;
                string submissionName = leaf.Submission.Name;

                string volumeName = string.Empty;
                string serverName = string.Empty;
                string destPath = string.Empty;
                DmsVolume destVol;

                using (LogTimerFactory.DMSTimer(Log, nameof(DeleteFileNotMoveFile)))
                {
                    using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                    {
                        repo.SplitFullName(location, out serverName, out volumeName, out destPath);
                        string driverServiceEndpoint = GetServiceHelper().DmsManager.GetDriverServiceEndpoint(serverName);
                        destVol = repo.GetVolume(driverServiceEndpoint, volumeName);
                    }
                }


                if (destVol != null && GetServiceHelper().DmsManager.LoginProcedure(destVol, location))
                {
                    using (LogTimerFactory.DMSTimer(Log, nameof(DeleteFileNotMoveFile)))
                    {
                        using (IDmsMetaRepository repo = GetServiceHelper().GetDmsMetaRepository())
                        {
                            repo.VolumeDelete(destVol, sourceDmsFile);

                            DmsFolder sourceFolder = repo.ObjectGetParent(sourceDmsFile) as DmsFolder;

                            if (sourceFolder != null)
                            {
                                CascadeFolderDelete(sourceFolder, string.Format("{0}\\{1}\\{2}", leaf.Submission.Destination, sourceAppName, submissionName));
                            }
                        }
                    }
                }
                else
                {
                    errmsg = string.Format("Please check the location '{0}'", location);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                errmsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Always false in this class.
        /// </summary>
        public virtual bool CanCreateStudy(ILeafObject leaf)
        {
            return false;
        }

    }
}
