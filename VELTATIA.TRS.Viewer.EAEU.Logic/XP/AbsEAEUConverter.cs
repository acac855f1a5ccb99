/*
 * Converts a parsed EAEU eCTD node group into the viewer's Submission model. It fills in region
 * header data, envelope metadata, outline tree nodes, extension folders and leaves.
 * ProcessMetadata reads the envelope properties into an EAEURegion. ProcessContent runs
 * ProcessNodeExtensions and then ProcessLeafs; both build dotted paths, register titles through
 * AddTreeTitle and store content in the submission's AllNodeContent, keyed by path. Localized
 * titles come from the subclass's EAEUTemplateIds lookup in the current _languageCode, and
 * LoadMetadatas turns the region fields into named metadata entries.
 */
using VELTATIA.TRS.Common.Data.Domain.EctdApplicationInteraction;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Viewer.Ectd.Region.XP.Logic;
using VELTATIA.TRS.Viewer.Entity;
using VELTATIA.TRS.Viewer.Ectd.Entity.EAEU;
using VELTATIA.TRS.Viewer.Utilities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using VELTATIA.TRS.Viewer.Ectd.Entity;
using VELTATIA.TRS.Viewer.EAEU.Interface;
using Modules = VELTATIA.TRS.Common.Data.Interface.Enums.Modules;
using FolderType = VELTATIA.TRS.Common.Data.Interface.Enums.FolderType;
using log4net;

namespace VELTATIA.TRS.Viewer.EAEU.Logic.XP
{
    /// <summary>
    /// Subclasses supply the template-id mapping and the DTD and region version strings. Results
    /// build up in the Submission passed to each method, so one submission can be filled by several
    /// calls.
    /// </summary>
    public abstract class AbsEAEUConverter : AbsRegionConverter
    {
        /// <summary>
        /// Lookup that turns section numbers, registration kind codes and attribute kind codes into
        /// localized descriptions. The code here treats an empty result as meaning there is no
        /// title for that section.
        /// </summary>
        protected abstract EAEUTemplateIds EAEUTemplateNodeIdMapping { get; }

        /// <summary>
        /// Holds one entry: Module1's underlying integer as text. ProcessContent instead compares
        /// against the enum name, as produced by Modules.Module1.ToString().
        /// </summary>
        protected virtual string[] _Modules { get { return new[] { ((int)Modules.Module1).ToString() }; } }

        /// <summary>
        /// Versions given at construction are copied into each region that ProcessInformation and
        /// ProcessMetadata create.
        /// </summary>
        protected string _dtdVersion = string.Empty;
        protected string _regionVersion = string.Empty;

        protected AbsEAEUConverter(string dtdVersion, string regionVersion)
        {
            _dtdVersion = dtdVersion;
            _regionVersion = regionVersion;
        }

        /// <summary>
        /// Puts a fresh EAEURegion on the submission that carries only the construction versions,
        /// replacing any region already there.
        /// </summary>
        protected override void ProcessInformation(Submission submission, object source)
        {
            submission.RegionInformation = new EAEURegion();
            submission.RegionInformation.RegionVersion = _regionVersion;
            submission.RegionInformation.DTDVersion = _dtdVersion;
        }

        /// <summary>
        /// Builds the region from the submission's name and sequence number and from the "env" node
        /// under the EAEU envelope node, taking the first match by template name at each level. If
        /// either node is missing or has no properties, the document and registration fields stay
        /// unset, but the new region still replaces the submission's region.
        /// </summary>
        protected override void ProcessMetadata(Submission submission, EctdNodeGroup node)
        {
            var region = new EAEURegion();
            region.RegionName = submission.RegionName;
            region.DTDVersion = _dtdVersion;
            // The region version comes from the node's template, not from the constructor value
            // that ProcessInformation uses.
            region.RegionVersion = node.TemplateVersion;
            region.SequenceNumber = submission.SequenceNumber;

            var enevNode = node.NodeGroups.FirstOrDefault(e => e.TemplateName == EAEUConstants.EAEU_EAEUENV);
            if (enevNode != null)
            {
                var enevEnvNode = enevNode.NodeGroups.FirstOrDefault(e => e.TemplateName == EAEUConstants.EAEU_EAEUENV_ENV);
                if (enevEnvNode != null)
                {
                    var properties = enevEnvNode.Properties;
                    if (properties != null && properties.Count > 0)
                    {
                        // Each getter takes the first property whose attribute name matches and
                        // returns an empty string when there is none. Of these, only the
                        // registration kind code is translated.
                        region.EDocId = GetEDocId(properties);
                        region.EDocRefId = GetEDocRefId(properties);
                        region.EDocDateTime = GetEDocDateTime(properties);
                        region.UnifiedCountryCode = GetUnifiedCountryCode(properties);
                        region.ApplicationId = GetApplicationId(properties);
                        region.RegistrationKindCode = GetRegistrationKindCode(properties);
                        region.RegistrationNumberId = GetRegistrationNumberId(properties);
                    }
                }
            }

            submission.RegionInformation = region;
        }

        protected override void ProcessContent(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            // A module list that is non-empty and lacks Module1's name (compared
            // case-insensitively) skips all content. A null or empty list lets everything through.
            if (modules != null && modules.Length > 0 && !modules.Contains(Modules.Module1.ToString(), StringComparer.InvariantCultureIgnoreCase))
                return;

            //Process Node Extensions
            ProcessNodeExtensions(submission, node, modules);
            ProcessLeafs(submission, node, modules);
        }

        protected override void ProcessNodeExtensions(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            // Only leaves that have a non-empty NodesExtensions string and belong to a requested
            // module contribute folders. A null Leaves list is treated as empty.
            foreach (var leaf in (node.Leaves ?? new List<EctdLeafObject>()).Where(l => !string.IsNullOrEmpty(l.NodesExtensions) &&
                                                        (modules == null || modules.Length == 0 || modules.Contains(l.Module.ToString(), StringComparer.InvariantCultureIgnoreCase))))
            {
                // One NodesExtensions value can hold several folder paths separated by "//". Empty
                // pieces are dropped, so "a.b//c.d" yields "a.b" and "c.d".
                var splittedForlderStructures = leaf.NodesExtensions.Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var folderStructure in splittedForlderStructures)
                {
                    var splittedForlders = folderStructure.Split('.');

                    // The folder title is the last dot-separated segment with its escaped dot and
                    // slash sequences restored, so an escaped dot inside a title does not split
                    // the path. For example "1.2.My&#46;Folder" gives the title "My.Folder".
                    var folderz = splittedForlders.LastOrDefault().Replace("&#46;", ".").Replace("&47;", "/").Replace("&92;", "\\");
                    // The sort order comes from the first FolderSortOders entry whose name equals
                    // the restored title. It is null when the list is missing or nothing matches.
                    var prder = leaf.FolderSortOders?.FirstOrDefault(n => n.Name == folderz)?.SortOrder;

                    var extensionFolder = new ExtensionFolder(submission)
                    {
                        NodeExtensionTitle = folderz

                    };
                    // The full path keeps its escaped sequences, and this raw path is the key the
                    // folder is stored and looked up under in AllNodeContent.
                    extensionFolder.TreeParentFullPath = folderStructure;
                    extensionFolder.Module = leaf.Module.ToString();
                    extensionFolder.Title = folderz;
                    extensionFolder.SortOrder = prder;

                    // A path key not yet in AllNodeContent counts as no existing folder; a
                    // folder with the same title under the same path is added only once.
                    var exfolder = submission.AllNodeContent.ContainsKey(folderStructure) ? submission.AllNodeContent[folderStructure].Where(i => i is ExtensionFolder && ((i as ExtensionFolder).Title == folderz)).FirstOrDefault() : null;
                    if (exfolder == null)
                    {
                        AddTreeTitle(submission, folderStructure);
                        AddNodeContent(submission.AllNodeContent, extensionFolder);
                    }
                }
            }

            // After the folders derived from leaves, the node's own extension folders are
            // processed. Only those of type NodeExtension are handled, and always as Module1.
            if (node.ExtensionFolders == null)
                return;

            foreach (var extFolder in node.ExtensionFolders)
            {
                if (extFolder.FolderType == FolderType.NodeExtension)
                {
                    ProcessNodeExtension(submission, extFolder, Modules.Module1);
                }
            }
        }

        /// <summary>
        /// For each leaf in a requested module, every prefix of its dotted section number that has
        /// an outline title gets a node entry. For example, section "1.2.3" checks "1", "1.2" and
        /// "1.2.3". A prefix without a title is skipped, but deeper prefixes are still checked.
        /// Unlike ProcessContent, there is no Module1 check here.
        /// </summary>
        protected override void ProcessLeafs(Submission submission, EctdNodeGroup node, string[] modules = null)
        {
            //Process Leafs
            if (node != null && node.Leaves != null)
            {
                foreach (var leaf in node.Leaves.Where(i => (modules == null || modules.Length == 0 || modules.Contains(i.Module.ToString(), StringComparer.InvariantCultureIgnoreCase))))
                {
                    var parts = leaf.SectionNumber.Split('.');
                    var sectNumber = string.Empty;
                    for (int i = 0; i < parts.Length; i++)
                    {
                        sectNumber += (i == 0) ? parts[i] : "." + parts[i];
                        var treeDesc = EAEUTemplateNodeIdMapping.GetTemplateDescription(sectNumber, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                        if (!string.IsNullOrEmpty(treeDesc))
                        {
                            EAEUNodeContent item = new EAEUNodeContent()
                            {
                                Name = sectNumber,
                                TreeParentFullPath = sectNumber,
                                Title = treeDesc,
                                Module = leaf.Module.ToString()
                            };

                            // The first entry for a path wins. Later leaves under the same prefix
                            // neither add to it nor replace it.
                            if (!submission.AllNodeContent.ContainsKey(sectNumber))
                            {

                                AddTreeTitle(submission, sectNumber);

                                submission.AllNodeContent.Add(sectNumber, new List<IContent> { item });
                            }
                        }
                    }

                    // The leaf is passed as Module1 whatever module it belongs to.
                    ProcessLeaf(submission, leaf, Modules.Module1);
                }
            }

        }

        protected override Leaf CreateLeaf(EctdLeafObject leaf, Submission nerdSub, Modules module, string parentFullPath = "")
        {
            // The base builds the generic leaf, which is copied into an EAEULeaf. The section
            // number becomes the tree parent, so the leaf nests under the node keyed by that
            // section in ProcessLeafs.
            var newLeaf = base.CreateLeaf(leaf, nerdSub, module, parentFullPath).CopyTo<Ectd.Entity.Leaf, EAEULeaf>();
            newLeaf.TreeParentFullPath = leaf.SectionNumber;
            if (leaf.LeafProperties != null)
            {
                // The attribute labels are fixed display text. Values are copied as they are and
                // may be null or empty.
                newLeaf.EctdAttributes.Add("File Indicator", leaf.LeafProperties.FileIndicator);
                newLeaf.EctdAttributes.Add("Drug Registration Document Code", leaf.LeafProperties.RegDocCode);
                newLeaf.EctdAttributes.Add("Drug Registration Document Name", leaf.LeafProperties.RegDocName);
                newLeaf.EctdAttributes.Add("Drug Registration File Code", leaf.LeafProperties.RegFileCode);
                newLeaf.EctdAttributes.Add("Drug Registration File Name", leaf.LeafProperties.RegFileName);
                newLeaf.EctdAttributes.Add("Validity Date", leaf.LeafProperties.ValidityDate);
                newLeaf.EctdAttributes.Add("Business Entity Name", leaf.LeafProperties.EntityName);
                newLeaf.EctdAttributes.Add("Drug Attribute Enum Text", leaf.LeafProperties.AttEnumText);
                newLeaf.EctdAttributes.Add("XML Document", leaf.LeafProperties.Details);
                newLeaf.EctdAttributes.Add("Document Name", leaf.LeafProperties.DocName);
                newLeaf.EctdAttributes.Add("Creation Date", leaf.LeafProperties.CreationDate);
                newLeaf.EctdAttributes.Add("Document ID", leaf.LeafProperties.DocId);
                if (leaf.LeafProperties.DocumentDescriptions != null && leaf.LeafProperties.DocumentDescriptions.Count > 0)
                {
                    newLeaf.DocumentDescriptions = GetDocumentDescription(leaf.LeafProperties);
                }
                // The checksum type is added only when the leaf has both a destination and a
                // non-empty checksum type.
                if (!string.IsNullOrEmpty(leaf.Destination) && !string.IsNullOrEmpty(leaf.LeafProperties?.CheckSumType))
                {
                    newLeaf.EctdAttributes.Add(LeafEAEUAttributeConstants.CheckSumType, leaf.LeafProperties?.CheckSumType);
                }
                // If the leaf carries no checksum, any CheckSum attribute left on the copied leaf
                // is removed, so no empty checksum row remains.
                if (string.IsNullOrEmpty(leaf.Checksum) && newLeaf.EctdAttributes.ContainsKey(LeafEAEUAttributeConstants.CheckSum))
                {
                    newLeaf.EctdAttributes.Remove(LeafEAEUAttributeConstants.CheckSum);
                }
            }
            return newLeaf;
        }

        /// <summary>
        /// Produces one description per nested entry, in the same order. The type code is looked up
        /// from the kind enum code, while the type name is taken unchanged. Callers must ensure
        /// DocumentDescriptions is not null, because it is iterated directly.
        /// </summary>
        protected List<DocumentDescription> GetDocumentDescription(LeafProperties leafProperties)
        {
            var docDescriptions = new List<DocumentDescription>();
            foreach (LeafProperties DocDescPropertie in leafProperties.DocumentDescriptions)
            {
                var documentDescription = new DocumentDescription
                {
                    DocDescription = DocDescPropertie.AttEnumText,
                    DocumentTypeCode = EAEUTemplateNodeIdMapping.GetTemplateDescription(DocDescPropertie.AttKindEnumCode, _languageCode, EAEUConstants.TemplateNameAttributeKindName),
                    DocumentTypeName = DocDescPropertie.AttKindName,

                };
                docDescriptions.Add(documentDescription);
            }
            return docDescriptions;
        }
        protected string GetRegistrationNumberId(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.RegistrationNumberId);
            if (dateMetadata != null)
            {
                return dateMetadata.Value;
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlike the other getters, this one translates the stored code into its metadata-template
        /// description. It returns whatever the lookup gives for a code that has no entry.
        /// </summary>
        protected string GetRegistrationKindCode(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.RegistrationKindCode);
            if (dateMetadata != null)
            {
                var code = dateMetadata.Value;
                return EAEUTemplateNodeIdMapping.GetTemplateDescription(code, _languageCode, EAEUConstants.TemplateNameMetadata);
            }
            return string.Empty;
        }

        protected string GetApplicationId(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.ApplicationId);
            if (dateMetadata != null)
            {
                return dateMetadata.Value;
            }

            return string.Empty;
        }

        protected string GetUnifiedCountryCode(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.UnifiedCountryCode);
            if (dateMetadata != null)
            {
                return dateMetadata.Value;
            }

            return string.Empty;
        }

        protected string GetEDocDateTime(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.EDocDateTime);
            if (dateMetadata != null)
            {
                return dateMetadata.Value;
            }

            return string.Empty;
        }

        protected string GetEDocId(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.EDocId);
            if (dateMetadata != null)
            {
                return dateMetadata.Value;
            }

            return string.Empty;
        }

        protected string GetEDocRefId(List<EctdMetadataInteraction> properties)
        {
            var dateMetadata = properties.FirstOrDefault(e => e.AttributeName == EAEUConstants.EDocRefId);
            if (dateMetadata != null)
            {
                return dateMetadata.Value;
            }

            return string.Empty;
        }
        /// <summary>
        /// Appends eight fixed-name entries taken from the region's fields; a region of any other
        /// type adds nothing. Fields that ProcessMetadata left empty produce entries with empty
        /// values. Because the entries are appended, calling this twice on the same region adds
        /// them twice.
        /// </summary>
        protected override void LoadMetadatas(IRegion region)
        {
            var eaeuRegion = region as EAEURegion;
            if (eaeuRegion != null)
            {
                var metaData = new List<Metadata>();
                metaData.Add(new Metadata { Name = "electronic-document-id", Value = eaeuRegion.EDocId });
                metaData.Add(new Metadata { Name = "electronic-document-reference-id", Value = eaeuRegion.EDocRefId });
                metaData.Add(new Metadata { Name = "electronic-document-created-datetime", Value = eaeuRegion.EDocDateTime });
                metaData.Add(new Metadata { Name = "application-id", Value = eaeuRegion.ApplicationId });
                metaData.Add(new Metadata { Name = "country-code", Value = eaeuRegion.UnifiedCountryCode });
                metaData.Add(new Metadata { Name = "registration-number", Value = eaeuRegion.RegistrationNumberId });
                metaData.Add(new Metadata { Name = "procedure-type", Value = eaeuRegion.RegistrationKindCode });
                metaData.Add(new Metadata { Name = "sequence-number", Value = eaeuRegion.SequenceNumber });

                eaeuRegion.Metadatas.AddRange(metaData);
            }
        }
        /// <summary>
        /// Walks each prefix of the dotted path, so "1.2.3" gives "1", "1.2" and "1.2.3". A prefix
        /// not yet in TreeNodeTitleIdList is appended to TreeNodeTitleList and gets a title in the
        /// current language, falling back to the raw segment (such as "3") when the template has no
        /// description. TreeNodeTitleList must already exist, because only the id dictionary is
        /// created here.
        /// </summary>
        protected override void AddTreeTitle(Submission nerdSub, string leafParentTreePath)
        {
            if (!string.IsNullOrEmpty(leafParentTreePath))
            {
                if (nerdSub.TreeNodeTitleIdList == null)
                {
                    nerdSub.TreeNodeTitleIdList = new Dictionary<string, List<DescriptionTitle>>();
                }
                var currentSegment = string.Empty;
                string tempDescription = string.Empty;
                string[] treePathArray = leafParentTreePath.Split('.');
                for (int currentIndex = 0; currentIndex < treePathArray.Length; currentIndex++)
                {
                    currentSegment += currentIndex == 0 ? treePathArray[currentIndex] : "." + treePathArray[currentIndex];
                    // FirstOrDefault on a dictionary yields a default pair with a null Key when
                    // there is no match, which is why the key is tested for emptiness.
                    var item = nerdSub.TreeNodeTitleIdList.FirstOrDefault(x => x.Key.Equals(currentSegment));
                    if (!string.IsNullOrEmpty(item.Key))
                    {
                        var currentDescription = EAEUTemplateNodeIdMapping.GetTemplateDescription(currentSegment, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                        // This joined text is only kept until the next new prefix overwrites it.
                        // As a result, each stored description is the prefix's own title, not the
                        // whole path.
                        tempDescription += currentIndex == 0 ? currentDescription : "/" + currentDescription;
                    }
                    else
                    {
                        nerdSub.TreeNodeTitleList.Add(currentSegment);

                        var currentDescription = EAEUTemplateNodeIdMapping.GetTemplateDescription(currentSegment, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                        tempDescription = (!string.IsNullOrEmpty(currentDescription)) ? currentDescription : treePathArray[currentIndex];

                        if (!nerdSub.TreeNodeTitleIdList.ContainsKey(currentSegment))
                        {
                            nerdSub.TreeNodeTitleIdList.Add(currentSegment, new List<DescriptionTitle>());
                        }
                        nerdSub.TreeNodeTitleIdList[currentSegment].Add(new DescriptionTitle() { Code = _languageCode, Description = tempDescription });
                    }
                }
            }
        }
        /// <summary>
        /// Performs the same prefix walk and registration as ProcessLeafs, but only for the first
        /// leaf whose module name matches. If no leaf matches that module, nothing happens.
        /// </summary>
        protected override void ProcessFirstNode(Submission submission, EctdNodeGroup node, Modules modules)
        {
            //Process Leafs
            if (node != null && node.Leaves != null)
            {
                var firstLeaf = node.Leaves.FirstOrDefault(e => e.Module.ToString() == modules.ToString());
                if (firstLeaf == null)
                    return;

                var parts = firstLeaf.SectionNumber.Split('.');
                var sectNumber = string.Empty;
                for (int i = 0; i < parts.Length; i++)
                {
                    sectNumber += (i == 0) ? parts[i] : "." + parts[i];
                    var treeDesc = EAEUTemplateNodeIdMapping.GetTemplateDescription(sectNumber, _languageCode, EAEUConstants.TemplateNameOutlineTree);
                    if (!string.IsNullOrEmpty(treeDesc))
                    {
                        EAEUNodeContent item = new EAEUNodeContent()
                        {
                            Name = sectNumber,
                            TreeParentFullPath = sectNumber,
                            Title = treeDesc,
                            Module = firstLeaf.Module.ToString()
                        };

                        if (!submission.AllNodeContent.ContainsKey(sectNumber))
                        {
                            AddTreeTitle(submission, sectNumber);

                            submission.AllNodeContent.Add(sectNumber, new List<IContent> { item });
                        }
                    }
                }

                ProcessLeaf(submission, firstLeaf, Modules.Module1);
            }
        }
        /// <summary>
        /// Passes straight through to the base implementation with the same arguments.
        /// </summary>
        protected override void ProcessMetadataAndContent(Submission submission, EctdNodeGroup node, string expandNodeId = "", string module = "")
        {
            base.ProcessMetadataAndContent(submission, node, expandNodeId, module);
        }
    }
    public class EAEUEnvelope
    { }
}
