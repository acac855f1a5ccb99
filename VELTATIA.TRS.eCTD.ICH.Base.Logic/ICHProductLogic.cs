/*
 * Supplies shared rules for ICH 3.2.P product node groups: moving a node group up or down among
 * its siblings, adding metadata entries to a node group, deciding whether excipient data may be
 * added or updated, and working out a product suffix number. The factory delegates injected by
 * Unity supply template node IDs, product and excipient descriptors, metadata objects and the eCTD
 * helper, and the methods call them where each object is needed. Product, dosage form, dosage
 * strength and manufacturer arrive as text in which "[Empty]" stands for a blank value, and they
 * are compared with the metadata held on the node group. Methods that change data persist each
 * object with InsertDb or UpdateDb as they go.
 */
using System.Collections.Generic;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.eCTD.Framework.Logic;
using VELTATIA.TRS.eCTD.ICH.Base.Interface.Enum;
using Operation = VELTATIA.TRS.eCTD.ICH.Base.Interface.Enum.Operation;
using System;
using System.Xml;
using Unity;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;

namespace VELTATIA.TRS.eCTD.ICH.Base.Logic
{
    /// <summary>
    /// Abstract base for the product rules; derived classes can override the virtual steps.
    /// </summary>
    public abstract class ICHProductLogic
    {
        /// <summary>
        /// Unity fills these [Dependency] properties, and each call of a delegate resolves its
        /// object from the container.
        /// </summary>
        [Dependency]
        public Func<ITemplateNodeId> CreateTemplateNodeId { get; set; }

        [Dependency]
        public Func<IProduct> CreateProduct { get; set; }

        [Dependency]
        public Func<IExcipient> CreateExcipient { get; set; }

        /// <summary>
        /// The four-argument factory takes node group, name, value and sort order; the
        /// five-argument one adds a metadata file name.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetadata4Params { get; set; }
            
        [Dependency]
        public Func<INodeGroup, string, string, long, string, IMetaData> CreateMetadata5Params { get; set; }

        [Dependency]
        public Func<EctdCommon> GetEctdCommon { get; set; }

        /// <summary>
        /// Finds the template body element whose templatenodeid equals the folder's TemplateNodeID
        /// and returns its leafpath attribute. The result is null when the folder has no node group
        /// or template, no element matches, or the attribute is missing or empty. Only the first
        /// matching element is read.
        /// </summary>
        public virtual XmlAttribute ResetFolderLeafPath(IFolderObject folder)
        {
            if (folder != null && folder.NodeGroup != null && folder.NodeGroup.Template != null)
            {
                IEctdTemplate template = folder.NodeGroup.Template as IEctdTemplate;
                string xpath = string.Format(@"//ectdxpress-template/body//*[@templatenodeid='{0}']", folder.TemplateNodeID);
                XmlNode node = template.XmlDocument.SelectSingleNode(xpath);
                if (node != null)
                {
                    XmlAttribute attribute = node.Attributes["leafpath"];
                    if (attribute != null && !string.IsNullOrEmpty(attribute.Value)) return attribute;
                }
            }
            return null;
        }

        /// <summary>
        /// Swaps a node group with its neighbour: MoveUp pairs index with index - 1, and MoveDown
        /// pairs it with index + 1. Nothing changes when the neighbour would fall outside the list.
        /// Example: sort orders [1, 2, 3] and MoveUp at index 2 give value = 1. Items 1 and 2 trade
        /// sort orders 2 and 3, and the item from index 2 is moved to index 1, so the list again
        /// runs 1, 2, 3.
        /// </summary>
        public virtual void ResetNodeGroupCollection(System.Collections.Generic.List<INodeGroup> ngColl, Operation operation, int index)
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

            // Both swapped items are saved before the list itself is rearranged; the list order
            // then matches the new sort orders.
            ngColl[index].UpdateDb();
            ngColl[value].UpdateDb();

            currentObject = ngColl[index];
            ngColl.RemoveAt(index);
            ngColl.Insert(value, currentObject);

            // After the move, index holds the former neighbour, and its ParentGroup is refreshed
            // so the parent's relations follow the new order.
            ngColl[index].ParentGroup.RefreshRelation();
        }

        /// <summary>
        /// Adds one metadata entry to a node group and persists it. The entry is inserted first,
        /// then appended to the node group's property collection, which is assigned back, and
        /// finally the node group itself is updated.
        /// </summary>
        public virtual IMetaData CreateMetadata(INodeGroup ng, string metaDataName, string metadataValue, long sortOrder, string _metaDataFileName
            , ILoginService _loginService)
        {
            // "[Empty]" is the placeholder for a blank value, so it is stored as an empty string.
            if (StringHelper.Equals(metadataValue, "[Empty]", true, true, true))
            {
                metadataValue = string.Empty;
            }

            IMetaData metaData = CreateMetadata5Params(ng, metaDataName, metadataValue, sortOrder, _metaDataFileName);
            MetaDataCollection metas = ng.Properties as MetaDataCollection;
            metaData.InsertDb();

            metas.Add(metaData);
            ng.Properties = metas;

            ng.UpdateDb();

            return metaData;
        }

        /// <summary>
        /// Returns false only when ng32p is the node group described by the four given values and
        /// some folder would block the change. For any other node group the answer is true.
        /// Matching uses the node group's own metadata, and a missing entry is read as the text
        /// "[NULL]".
        /// </summary>
        public virtual bool CanAddExcipient(INodeGroup ng32p, IMetadataVariable metadataVariable, string product, string dosageForm, string dosageStrength, string manufacturer)
        {
            // Each "[Empty]" argument is turned into an empty string before the comparison.
            if (StringHelper.Equals(product, "[Empty]", true, true, true))
            {
                product = string.Empty;
            }

            if (StringHelper.Equals(dosageForm, "[Empty]", true, true, true))
            {
                dosageForm = string.Empty;
            }

            if (StringHelper.Equals(dosageStrength, "[Empty]", true, true, true))
            {
                dosageStrength = string.Empty;
            }

            if (StringHelper.Equals(manufacturer, "[Empty]", true, true, true))
            {
                manufacturer = string.Empty;
            }

            MetaDataCollection metaDataCollection = ng32p.Properties as MetaDataCollection;
            if (StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.Product, "[NULL]"), product, true, true, true)
                && StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.DosageForm, "[NULL]"), dosageForm, true, true, true)
                && StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.DosageStrength, "[NULL]"), dosageStrength, true, true, true)
                && StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.Manufacturer, "[NULL]"), manufacturer, true, true, true))
            {
                // Every product folder must be in Normal status and not edit-locked; the first one
                // that fails ends the check with false.
                var productFolders = ng32p.FindFolders(CreateProduct().TemplateNodeIds);
                foreach (var _productFolder in productFolders)
                {
                    if (_productFolder.FolderNodeStatus != FolderStatus.Normal)
                    {
                        return false;
                    }

                    if (_productFolder.EditLocked == true)
                    {
                        return false;
                    }
                }

                // Only ColumnRow excipient folders are checked, and other folder types are
                // skipped. Each checked folder must be Normal, unlocked, and pass
                // RecCanUpdateMetadataParent.
                var excipientFolders = ng32p.FindFolders(CreateExcipient().TemplateNodeIds);
                foreach (var excipientFolder in excipientFolders)
                {
                    if (excipientFolder.FolderType != FolderType.ColumnRow)
                    {
                        continue;
                    }

                    if (excipientFolder.FolderNodeStatus != FolderStatus.Normal)
                    {
                        return false;
                    }

                    if (excipientFolder.EditLocked == true)
                    {
                        return false;
                    }

                    var value = GetEctdCommon().RecCanUpdateMetadataParent(excipientFolder);
                    if (!value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the same four-value match on ng32p as CanAddExcipient, but then checks the separate
        /// excipient node group. Its excipient folders of every type must be Normal, unlocked, and
        /// pass both RecCanUpdateMetadata and RecCanUpdateMetadataParent. Each leaf in its root
        /// folder's Leaves must also be in Normal status. A non-matching ng32p gives true without
        /// looking at excipNodeGroup.
        /// </summary>
        public virtual bool CanUpdateExcipient(INodeGroup ng32p, INodeGroup excipNodeGroup, IMetadataVariable metadataVariable, string product, string dosageForm, string dosageStrength, string manufacturer)
        {
            if (StringHelper.Equals(product, "[Empty]", true, true, true))
            {
                product = string.Empty;
            }

            if (StringHelper.Equals(dosageForm, "[Empty]", true, true, true))
            {
                dosageForm = string.Empty;
            }

            if (StringHelper.Equals(dosageStrength, "[Empty]", true, true, true))
            {
                dosageStrength = string.Empty;
            }

            if (StringHelper.Equals(manufacturer, "[Empty]", true, true, true))
            {
                manufacturer = string.Empty;
            }

            MetaDataCollection metaDataCollection = ng32p.Properties as MetaDataCollection;
            if (StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.Product, "[NULL]"), product, true, true, true)
                && StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.DosageForm, "[NULL]"), dosageForm, true, true, true)
                && StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.DosageStrength, "[NULL]"), dosageStrength, true, true, true)
                && StringHelper.Equals(metaDataCollection.GetMetaDataValue(metadataVariable.Manufacturer, "[NULL]"), manufacturer, true, true, true))
            {
                var excipientFolders = excipNodeGroup.FindFolders(CreateExcipient().TemplateNodeIds);
                foreach (var excipientFolder in excipientFolders)
                {
                    if (excipientFolder.FolderNodeStatus != FolderStatus.Normal)
                    {
                        return false;
                    }

                    if (excipientFolder.EditLocked == true)
                    {
                        return false;
                    }

                    var value1 = GetEctdCommon().RecCanUpdateMetadata(excipientFolder);
                    if (!value1)
                    {
                        return false;
                    }
                    var value2 = GetEctdCommon().RecCanUpdateMetadataParent(excipientFolder);
                    if (!value2)
                    {
                        return false;
                    }
                }

                foreach (ILeafObject _leaf in excipNodeGroup.RootFolder.Leaves)
                {
                    if (_leaf.LeafNodeStatus != LeafStatus.Normal) return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Ensures the node group carries an entry named by ExcipientMetadataFolderName. When the
        /// entry is missing, it is created with an empty value and sort order 3, inserted, added to
        /// the properties, the node group is saved and then returned. When the entry already
        /// exists, or ng is null, the result is null, so a non-null result means the entry was just
        /// created.
        /// </summary>
        public virtual INodeGroup UpdateExcipientNodeGroup(INodeGroup ng, string excipient, string folderName, IMetadataVariable metadataVariable, ILoginService _loginService)
        {
            if (ng == null) return null;

            var metaDataCollection = ng.Properties as MetaDataCollection;
            {
                IMetaData metadataFolderName = metaDataCollection.GetMetaData(metadataVariable.Excipient);

                IMetaData metaData = metaDataCollection.GetMetaData(metadataVariable.ExcipientMetadataFolderName);
                if (metaData == null)
                {
                    IMetaData metadata = CreateMetadata4Params(ng, metadataVariable.ExcipientMetadataFolderName, string.Empty, 3);
                    metadata.InsertDb();

                    metaDataCollection.Add(metadata);
                    ng.Properties = metaDataCollection;
                    ng.UpdateDb();

                    return ng;
                }
            }

            return null;
        }

        /// <summary>
        /// Works out a product suffix number by scanning the 3.2.P children of ichNodeGroup that
        /// share the given product, dosage form and strength; manufacturer is not compared. A
        /// matching child with a numeric suffix raises the result to that value if it is higher, an
        /// empty suffix leaves the result alone, and a child with no suffix entry adds one. Order
        /// matters: starting from 0, suffixes 2, 5 and none give 6, while none, 2, 5 give 5.
        /// </summary>
        public int GetSuffixNumber(INodeGroup ichNodeGroup, IMetadataVariable _metadataVariable, int suffixNumber, string product, string dosageForm, string dosageStrength)
        {
            ITemplateNodeId tempId = CreateTemplateNodeId();
            NodeGroupCollection fgCollection = ichNodeGroup.FindChildrenByTemplateNodeID(new string[] { tempId.IchM32P }) as NodeGroupCollection;
            foreach (INodeGroup _fg in fgCollection)
            {
                MetaDataCollection mdCollection = _fg.Properties as MetaDataCollection;
                if (StringHelper.Equals(mdCollection.GetMetaDataValue(_metadataVariable.Product, "[NULL]"), product, true, true, true)
                    && StringHelper.Equals(mdCollection.GetMetaDataValue(_metadataVariable.DosageForm, "[NULL]"), dosageForm, true, true, true)
                    && StringHelper.Equals(mdCollection.GetMetaDataValue(_metadataVariable.DosageStrength, "[NULL]"), dosageStrength, true, true, true))
                {
                    IMetaData mdOperateSuffixNumber = mdCollection.GetMetaData(_metadataVariable.ProductSuffixNumber);
                    if (mdOperateSuffixNumber != null)
                    {
                        if (!StringHelper.IsNullOrEmpty(mdOperateSuffixNumber.Value, true))
                        {
                            // Convert.ToInt32 throws for text that is not an integer.
                            if (Convert.ToInt32(mdOperateSuffixNumber.Value) > suffixNumber)
                                suffixNumber = Convert.ToInt32(mdOperateSuffixNumber.Value);
                        }
                    }
                    else suffixNumber++;
                }
            }

            return suffixNumber;
        }

        /// <summary>
        /// Same scan over the siblings that share nGroup's parent template node, but nGroup's own
        /// suffix is skipped unless manufacturerChanged. In that case its value is returned at
        /// once, ignoring any higher sibling counted after it. A suffix entry with an empty value
        /// on nGroup gives 0.
        /// </summary>
        public int GetSuffixNumber(INodeGroup nGroup, INodeGroup ichNodeGroup, IMetadataVariable _metadataVariable, int suffixNumber, string product, string dosageForm, string dosageStrength, bool manufacturerChanged)
        {
            // Siblings are found under the template node that is nGroup's parent, not under a
            // fixed 3.2.P node ID.
            NodeGroupCollection fgCollection = ichNodeGroup.FindChildrenByTemplateNodeID(new string[] { nGroup.Template.ParentTemplateNodeID }) as NodeGroupCollection;
            foreach (INodeGroup _fg in fgCollection)
            {
                MetaDataCollection mdCollection = _fg.Properties as MetaDataCollection;
                if (StringHelper.Equals(mdCollection.GetMetaDataValue(_metadataVariable.Product, "[NULL]"), product, true, true, true)
                    && StringHelper.Equals(mdCollection.GetMetaDataValue(_metadataVariable.DosageForm, "[NULL]"), dosageForm, true, true, true)
                    && StringHelper.Equals(mdCollection.GetMetaDataValue(_metadataVariable.DosageStrength, "[NULL]"), dosageStrength, true, true, true))
                {
                    IMetaData mdOperateSuffixNumber = mdCollection.GetMetaData(_metadataVariable.ProductSuffixNumber);
                    if (mdOperateSuffixNumber != null)
                    {
                        // Node groups are matched by NodeGroupKey rather than by reference.
                        if (_fg.DataModel.NodeGroupKey == nGroup.DataModel.NodeGroupKey)
                        {
                            if (manufacturerChanged)
                            {
                                // The value replaces the running result instead of being compared
                                // with it. Example: if nGroup has suffix "3" and an earlier
                                // sibling had 5, the result is 3.
                                suffixNumber = StringHelper.IsNullOrEmpty(mdOperateSuffixNumber.Value, true) ? 0 : Convert.ToInt32(mdOperateSuffixNumber.Value);
                                break;
                            }
                        }
                        else
                        {
                            if (!StringHelper.IsNullOrEmpty(mdOperateSuffixNumber.Value, true))
                            {
                                if (Convert.ToInt32(mdOperateSuffixNumber.Value) > suffixNumber)
                                    suffixNumber = Convert.ToInt32(mdOperateSuffixNumber.Value);
                            }
                        }
                    }
                    else suffixNumber++;
                }
            }

            return suffixNumber;
        }
    }
}
