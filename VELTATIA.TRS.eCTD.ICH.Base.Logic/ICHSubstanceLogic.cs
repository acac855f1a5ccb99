/*
 * Supplies the substance-side rules for ICH 2.3.S and 3.2.S node groups.
 * InitSubstanceTemplatesLogic reads every eCTD template from the service helper, pairs the 2.3.S
 * and 3.2.S metadata templates under one name in the caller's dictionary, and records short names
 * in dicShortName. CanChangeTemplate compares the template node IDs of folders that hold leaves in
 * existing substance node groups with the leaf nodes of a target SubstanceTemplate, so a switch is
 * allowed only when each such folder ID is a leaf node there. Other members filter node groups by
 * parent template node, swap neighbours' sort orders, and reapply template attributes to folders.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Enum;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Unity;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    public abstract partial class ICHSubstanceLogic
    {
        /// <summary>
        /// Lazy dependencies: the service helper and template node IDs are resolved on the first
        /// read of Value and reused afterwards.
        /// </summary>
        [Dependency]
        public Lazy<IServiceHelper> GetServiceHelper { get; set; }

        [Dependency]
        public Lazy<ITemplateNodeId> CreateTemplateNodeId { get; set; }

        /// <summary>
        /// Maps a template alias to its short name; AddMappingTemplate fills it, and a later
        /// template with the same alias overwrites the earlier entry.
        /// </summary>
        public Dictionary<string, string> dicShortName = new Dictionary<string, string>();

        /// <summary>
        /// Names of up to 64 characters pass and 65 or more fail; a null name throws on Length.
        /// </summary>
        public virtual bool IsMetadataFolderLengthValid(string folderName)
        {
            int maxLength = 64;

            if (folderName.Length > maxLength)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns an empty string in this base class.
        /// </summary>
        public virtual string GetMetadataFolderLengthValid(string folderName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Example: leaves sit in folders with node IDs A and B. A target whose templates mark A, B
        /// and C as leaf nodes is accepted, and one marking only A is rejected. With no leaves at
        /// all, any target is accepted, even null.
        /// </summary>
        public virtual bool CanChangeTemplate(NodeGroupCollection subNGCol, SubstanceTemplate subTemplate)
        {
            List<string> leafParentFolderIds = GetLeafParentFolderTemplateNodeIds(subNGCol);
            if (leafParentFolderIds.Count == 0) return true;

            List<string> templateRequiredNodeIds = GetTemplateRequiredNodeIds(subTemplate);
            foreach (var _nodeId in leafParentFolderIds)
            {
                if (!templateRequiredNodeIds.Contains(_nodeId)) return false;
            }

            return true;
        }

        /// <summary>
        /// Collects the templatenodeid values of elements marked leafnode='1', first from the 2.3.S
        /// template and then from the 3.2.S one, skipping empty and repeated IDs. A null
        /// SubstanceTemplate or a missing half contributes nothing.
        /// </summary>
        public virtual List<string> GetTemplateRequiredNodeIds(SubstanceTemplate subTemplate)
        {
            List<string> returnValue = new List<string>();
            if (subTemplate == null) return returnValue;

            string xPath = @"//ectdxpress-template/body//*[@templatenodeid and @leafnode='1']";
            if (subTemplate.Template23S != null)
            {
                XmlNodeList nlRequired = subTemplate.Template23S.XmlDocument.SelectNodes(xPath);
                if (nlRequired != null)
                {
                    foreach (XmlNode _node in nlRequired)
                    {
                        // The XPath requires templatenodeid, so the attribute lookup finds it.
                        string templateNodeId = _node.Attributes["templatenodeid"].Value;
                        if (!string.IsNullOrEmpty(templateNodeId) && !returnValue.Contains(templateNodeId)) returnValue.Add(templateNodeId);
                    }
                }
            }

            if (subTemplate.Template32S != null)
            {
                XmlNodeList nlRequired = subTemplate.Template32S.XmlDocument.SelectNodes(xPath);
                if (nlRequired != null)
                {
                    foreach (XmlNode _node in nlRequired)
                    {
                        string templateNodeId = _node.Attributes["templatenodeid"].Value;
                        if (!string.IsNullOrEmpty(templateNodeId) && !returnValue.Contains(templateNodeId)) returnValue.Add(templateNodeId);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Gathers every leaf from each node group's root folder, then maps each leaf to its
        /// nearest folder template node ID, keeping each ID once in first-seen order.
        /// </summary>
        public virtual List<string> GetLeafParentFolderTemplateNodeIds(NodeGroupCollection ngCol)
        {
            List<string> returnValue = new List<string>();
            if (ngCol == null || ngCol.Count == 0) return returnValue;

            List<ILeafObject> leaves = new List<ILeafObject>();

            foreach (INodeGroup nodeGroup in ngCol)
            {
                foreach (ILeafObject leaf in nodeGroup.RootFolder.Leaves)
                {
                    leaves.Add(leaf);
                }
            }

            foreach (var leaf in leaves)
            {
                string templateNodeId = GetLeafParentFolderTemplateNodeId(leaf);
                if (!string.IsNullOrEmpty(templateNodeId) && !returnValue.Contains(templateNodeId)) returnValue.Add(templateNodeId);
            }

            return returnValue;
        }

        /// <summary>
        /// Climbs from the leaf's parent folder until a folder with a non-empty TemplateNodeID is
        /// found. If the chain ends first, the last null or empty value is returned, and
        /// GetLeafParentFolderTemplateNodeIds drops it.
        /// </summary>
        public virtual string GetLeafParentFolderTemplateNodeId(ILeafObject leaf)
        {
            if (leaf == null) return null;

            IFolderObject folder = leaf.ParentFolder;
            string templateNodeId = folder.TemplateNodeID;
            while (string.IsNullOrEmpty(templateNodeId))
            {
                folder = folder.ParentFolder;
                if (folder == null)
                {
                    break;
                }
                templateNodeId = folder.TemplateNodeID;
            }
            return templateNodeId;
        }

        /// <summary>
        /// Keeps, in input order, only the node groups whose parent template node is 2.3.S or
        /// 3.2.S, and returns them in a new collection.
        /// </summary>
        public virtual NodeGroupCollection GetSubstanceNodeGroups(NodeGroupCollection ngCollection)
        {
            ITemplateNodeId tempId = CreateTemplateNodeId.Value;
            NodeGroupCollection ngCol = new NodeGroupCollection();

            foreach (INodeGroup ng in ngCollection)
            {
                if (ng.DataModel.ParentTemplateNodeId == tempId.IchM23S || ng.DataModel.ParentTemplateNodeId == tempId.IchM32S) ngCol.Add(ng);
            }

            return ngCol;
        }

        /// <summary>
        /// Neighbour swap of sort orders and list positions. Example: MoveDown at the last index
        /// returns at once, while MoveDown at index 0 of three items saves both swapped items and
        /// moves item 0 to position 1.
        /// </summary>
        public virtual void ResetNodeGroupCollection(List<INodeGroup> ngColl, Operation operation, int index)
        {
            double mySortOrder = 0;
            double temp = 0;
            INodeGroup currentObject = null;
            int value = 0;

            if (operation == Operation.MoveUp)
            {
                value = index - 1;
                if (value < 0) return;
                mySortOrder = ngColl[index].DataModel.SortOrder.Value;
                temp = mySortOrder;
                ngColl[index].DataModel.SortOrder = ngColl[value].DataModel.SortOrder;
                ngColl[value].DataModel.SortOrder = temp;
            }

            if (operation == Operation.MoveDown)
            {
                value = index + 1;
                if (value > ngColl.Count - 1) return;
                mySortOrder = ngColl[index].DataModel.SortOrder.Value;
                temp = mySortOrder;
                ngColl[index].DataModel.SortOrder = ngColl[value].DataModel.SortOrder;
                ngColl[value].DataModel.SortOrder = temp;
            }

            ngColl[index].UpdateDb();
            ngColl[value].UpdateDb();

            currentObject = ngColl[index];
            ngColl.RemoveAt(index);
            ngColl.Insert(value, currentObject);

            ngColl[index].ParentGroup.RefreshRelation();
        }

        /// <summary>
        /// Walks every template body element that has a templatenodeid and passes that element to
        /// RetsetProperties on each folder of the node group with the same ID. Template nodes with
        /// no matching folder are skipped.
        /// </summary>
        public virtual void ResetFoldersProperties(INodeGroup nodeGroup, IEctdTemplate template)
        {
            if (nodeGroup == null || template == null) return;

            string xPath = @"//ectdxpress-template/body//*[@templatenodeid]";
            XmlNodeList nl = template.XmlDocument.SelectNodes(xPath);
            if (nl != null)
            {
                foreach (XmlNode node in nl)
                {
                    string templateNodeId = node.Attributes["templatenodeid"].Value;
                    if (!string.IsNullOrEmpty(templateNodeId))
                    {
                        IFolderObject[] fos = nodeGroup.FindFolders(new string[] { templateNodeId });
                        if (fos != null)
                        {
                            foreach (IFolderObject _folder in fos)
                            {
                                _folder.RetsetProperties(node);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// templateNames is replaced by the list that AddMappingTemplate builds, while mapping is
        /// filled in place. "Normal" is then dropped from the names but kept in mapping, and the
        /// rest are sorted. Names already in mapping before the call are not listed again.
        /// </summary>
        public virtual void InitSubstanceTemplatesLogic(ref List<string> templateNames, ref Dictionary<string, SubstanceTemplate> mapping, string typeICH = null)
        {
            IEnumerable<IEctdTemplate> templates = GetServiceHelper.Value.TemplateManager.GetAllEctdTemplates();
            templateNames = AddMappingTemplate(templates, mapping, typeICH);

            templateNames.Remove("Normal");

            if (templateNames.Count > 0) templateNames.Sort();
        }

        /// <summary>
        /// Pairs the 2.3.S and 3.2.S metadata templates (of the ICH type, when one is given) by the
        /// alias in their header, "Normal" for a template without one, and keeps each short name.
        /// Returns the names in the order first met.
        /// </summary>
        protected virtual List<string> AddMappingTemplate(IEnumerable<IEctdTemplate> templates, Dictionary<string, SubstanceTemplate> mapping, string typeICH = null)
        {
            var templateNodeId = CreateTemplateNodeId.Value;
            var templateNames = new List<string>();
            foreach (IEctdTemplate template in templates)
            {
                // Category must equal "METADATA" and, when typeICH is given, Type must equal it;
                // any other template is skipped.
                if (!StringHelper.Equals(template.Category, "METADATA", true, true, true)
                    || (typeICH != null && !StringHelper.Equals(template.Type, typeICH, true, true, true)))
                {
                    continue;
                }

                // Only templates whose parent node is 2.3.S or 3.2.S are kept, and is23S decides
                // which half of the pair each one fills.
                bool is23S = template.ParentTemplateNodeID == templateNodeId.IchM23S;
                if (!is23S && template.ParentTemplateNodeID != templateNodeId.IchM32S)
                {
                    continue;
                }

                string alias = template.ReadHeaderTemplateInfo(template.XmlDocument, "alias");
                string name = string.IsNullOrEmpty(alias) ? "Normal" : alias;
                SubstanceTemplate substanceTemplate;
                if (!mapping.TryGetValue(name, out substanceTemplate))
                {
                    substanceTemplate = new SubstanceTemplate(name);
                    mapping.Add(name, substanceTemplate);
                    templateNames.Add(name);
                }

                // A second template with the same alias for the same half replaces the first.
                if (is23S)
                    substanceTemplate.Template23S = template;
                else
                    substanceTemplate.Template32S = template;

                string shortName = template.ReadHeaderTemplateInfo(template.XmlDocument, "shortname");
                if (!string.IsNullOrEmpty(shortName))
                {
                    dicShortName[name] = shortName;
                }
            }
            return templateNames;
        }

        /// <summary>
        /// Returns null in this base class.
        /// </summary>
        public virtual NodeGroupCollection GetNodeGroupCollection(ISubmission currentSubmission)
        {
            return null;
        }
    }
}
