/*
 * Wraps a node group that sits under the M32P template node and manages the excipient child groups
 * beneath it. Open checks a group's parent template id and returns a container-built wrapper bound
 * to it. The Excipients getter reads excipient, product and folder metadata from the children
 * under IchM32P4 and drops repeated names. Both CreateExcipients overloads first filter out
 * excipients already present. For each remaining excipient and each template node id, they build a
 * child group, attach its template and three ordered metadata entries, insert it into the
 * database, append it to the parent's collection and refresh relations. NodeGroup and the injected
 * factories must be set before use, so instances are meant to come from the container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Unity;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.ICH.Base.Interface;
using IProduct = VELTATIA.TRS.Common.ICH.Base.Interface.IProduct;
using VELTATIA.TRS.Common.Utility.Helper;


namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
    /// <summary>
    /// M32P Node that consisting of Excipients
    /// </summary>
    public class M32PDrugProduct : IM32PDrugProduct
    {
        #region Fields

        /// <summary>
        /// Supplies the key names, such as Excipient, Product and ExcipientMetadataFolderName,
        /// under which excipient child groups store and are read by their metadata.
        /// </summary>
        private readonly MetadataVariable _metadataVariable = new MetadataVariable();

        private readonly TemplateNodeId _templateNodeId = new TemplateNodeId();

       
        /// <summary>
        /// The parent M32P group stays null until NodeGroup is set or Open binds a fresh instance.
        /// Excipients and both CreateExcipients overloads dereference it without a check.
        /// </summary>
        private INodeGroup _nodeGroup = null;

        /// <summary>
        /// Read only by the product overload of CreateExcipients, where a non-empty value replaces
        /// the parent template's type in the template lookup.
        /// </summary>
        private string _typeICH;

        #endregion

        #region Dependency injection

        /// <summary>
        /// Unity fills these Dependency properties when it builds the object; an instance made with
        /// new leaves them null, and Open and CreateExcipients call them directly. The arguments
        /// here are group, key, value and order.
        /// </summary>
        [Dependency]
        public Func<INodeGroup, string, string, long, IMetaData> CreateMetaDataWithParam { get; set; }

        [Dependency]
        public Func<IM32PDrugProduct> M32PDrugProductInstance { get; set; }

        [Dependency]
        public Func<IExcipient> ExcipientInstance { get; set; }

        [Dependency]
        public Func<IEctdTemplate> CreateEctdTemplate { get; set; }

        [Dependency]
        public Func<INodeGroup> CreateNodeGroup { get; set; }

        #endregion

        #region Properties

        public INodeGroup NodeGroup
        {
            get { return _nodeGroup; }
            set { _nodeGroup = value; }
        }

        #endregion

        #region IICHBase Implementation

        public string TypeICH
        {
            get { return _typeICH; }
            set { _typeICH = value; }
        }

        #endregion

        

        #region instance creation functions

        /// <summary>
        /// get nodegroup Getservicehelper
        /// </summary>
        [Dependency]
        public Func<IServiceHelper> GetServiceHelper { get; set; }

        #endregion instance creation functions

        #region ID

        /// <summary>
        /// M32P Node that consisting of Excipients
        /// </summary>
        public M32PDrugProduct()
        {
        }

        #endregion IM32PDrugProduct Implementation

        #region Static Function

        /// <summary>
        /// Opens the specified nodegroup.
        /// </summary>
        /// <param name="nodeGroup">The nodegroup.</param>
        /// <returns></returns>
        public IM32PDrugProduct Open(INodeGroup nodeGroup)
        {
            // Compares against a fresh TemplateNodeId rather than the field; a null group or
            // template throws here, while a group under any other parent yields null.
            if (nodeGroup.Template.ParentTemplateNodeID == new TemplateNodeId().IchM32P)
            {
                // The result is a new container-built instance, not this one, so this object's own
                // NodeGroup is left unchanged.
                var m32PDrugProduct = M32PDrugProductInstance();
                m32PDrugProduct.NodeGroup = nodeGroup;
                return m32PDrugProduct;
            }
            else
            {
                return null;
            }
        }

        #endregion Static Function

        #region Functions

        /// <summary>
        /// Gets the excipients of the current node group
        /// </summary>
        public IExcipient[] Excipients
        {
            get
            {
                var excipients = new List<IExcipient>();

                foreach (INodeGroup nodeGroup in _nodeGroup.GetNodeGroups(_templateNodeId.IchM32P4))
                {
                    // Only children under IchM32P4 count as excipients; this cast throws for any
                    // INodeGroup that is not the concrete NodeGroup.
                    NodeGroup instance = (NodeGroup) nodeGroup;
                    {
                        MetaData excipientMetaData =
                            (((MetaDataCollection) instance.Properties).GetMetaData(_metadataVariable.Excipient)
                                as MetaData);
                        // A child without Excipient metadata yields a null name rather than
                        // failing.
                        string name = excipientMetaData == null ? null : excipientMetaData.Value;

                        string folderName =
                            ((MetaDataCollection) instance.Properties).GetMetaDataValue(
                                _metadataVariable.ExcipientMetadataFolderName);
                        string productName =
                            ((MetaDataCollection) instance.Properties).GetMetaDataValue(_metadataVariable.Product);

                        // A folder name that StringHelper treats as empty becomes string.Empty, so
                        // callers never see null there.
                        if (StringHelper.IsNullOrEmpty(folderName, true))
                        {
                            folderName = string.Empty;
                        }

                        // An ordinal name match keeps the first child for each name; for example,
                        // children A, B, A give [A, B], and two unnamed children collapse into
                        // one.
                        if (excipients.Any(x => string.Equals(x.Name, name)))
                        {
                            continue;
                        }
                        Excipient excipient = new Excipient(name, folderName, productName);
                        excipients.Add(excipient);
                    }
                }

                return excipients.ToArray();
            }
        }

        /// <summary>
        /// Get list of new excipient which not exist yet in current node group
        /// </summary>
        /// <param name="excipients"></param>
        /// <returns></returns>
        private IExcipient[] GetNewExcipients(IExcipient[] excipients)
        {
            // Copies the input so the caller's array is untouched. Remove uses the excipients'
            // Equals and drops only the first match, so with A existing, an input of [A, A]
            // returns [A].
            List<IExcipient> newExcipients = new List<IExcipient>(excipients);
            foreach (IExcipient excipient in Excipients)
                newExcipients.Remove(excipient);
            return newExcipients.ToArray();
        }

        /// <summary>
        /// 14:2014/11/10: Create excipients from xml only
        /// </summary>
        /// <param name="excipients"></param>
        public virtual void CreateExcipients(IExcipient[] excipients)
        {
            // Filtering first means a repeat call with the same list creates nothing, as long as
            // existing excipients compare equal to the inputs.
            excipients = GetNewExcipients(excipients);
            var submission = _nodeGroup.OwnerSubmission;
            foreach (var excipient in excipients)
            {
                // A fresh excipient is built only to read its TemplateNodeIds; each new excipient
                // gets one child per id, so three excipients and two ids create six groups.
                foreach (var templateNodeId in ExcipientInstance().TemplateNodeIds)
                {
                    INodeGroup childGroup = CreateNodeGroup();

                    childGroup.OwnerSubmission = submission;
                    childGroup.ParentGroup = _nodeGroup;
                    childGroup.ParentTemplateNodeID = templateNodeId;

                    var template = _nodeGroup.Template;
                    // Takes the first template that matches the parent's type and version for this
                    // id; if none matches, Template is null.
                    childGroup.Template = CreateEctdTemplate().GetEctdTemplates(template.Type, template.Version, templateNodeId).FirstOrDefault();

                    // LastChildSortOrder is read again for each child, so the numbering depends on
                    // it reflecting the group appended in the previous pass.
                    childGroup.SortOrder = _nodeGroup.LastChildSortOrder + 1;

                    MetaDataCollection metaDatas = childGroup.Properties as MetaDataCollection;
                    if (metaDatas != null)
                    {
                        // Orders 1 to 3 fix the sequence name, product, folder name. A null
                        // product is stored as an empty string, while name and folder are passed
                        // as given.
                        metaDatas.Add(CreateMetaDataWithParam(childGroup, _metadataVariable.Excipient, excipient.Name, 1));
                        metaDatas.Add(CreateMetaDataWithParam(childGroup, _metadataVariable.Product, excipient.Product ?? string.Empty, 2));
                        metaDatas.Add(CreateMetaDataWithParam(childGroup, _metadataVariable.ExcipientMetadataFolderName, excipient.FolderName, 3));
                    }
                    childGroup.Properties = metaDatas;
                    // The child is persisted before it joins the parent's in-memory collection,
                    // and the parent's relations are refreshed afterwards.
                    childGroup.InsertDb(); //Insert into database                   

                    // Only a NodeGroupCollection receives the child, and the result of the cast is
                    // written back to the parent in either case.
                    NodeGroupCollection instance = _nodeGroup.NodeGroups as NodeGroupCollection;
                    if (instance != null) instance.Add(childGroup);
                    _nodeGroup.NodeGroups = instance;
                    // refresh the node relation
                    NodeGroup nodegroup = childGroup.ParentGroup as NodeGroup;
                    if (nodegroup != null) nodegroup.RefreshRelation();
                }
            }
        }

        /// <summary>
        /// 14:2014/11/10: Create excipients from product
        /// </summary>
        /// <param name="product"></param>
        public virtual void CreateExcipients(IProduct product)
        {
            IExcipient[] excipients = GetNewExcipients(product.Excipients);
            var submission = _nodeGroup.OwnerSubmission;
            foreach (var excipient in excipients)
            {
                foreach (var templateNodeId in ExcipientInstance().TemplateNodeIds)
                {
                    INodeGroup childGroup = CreateNodeGroup();
                    childGroup.OwnerSubmission = submission;
                    childGroup.ParentGroup = _nodeGroup;
                    childGroup.ParentTemplateNodeID = templateNodeId;

                    var template = _nodeGroup.Template;
                    string type;
                    // Unlike the array overload, a set TypeICH overrides the parent template's
                    // type in the lookup.
                    if (string.IsNullOrEmpty(TypeICH))
                    {
                        type = template.Type;
                    }
                    else
                    {
                        type = TypeICH;
                    }
                    childGroup.Template = CreateEctdTemplate().GetEctdTemplates(type, template.Version, templateNodeId).FirstOrDefault();
                    // This overload also copies the template, submission and parent keys into the
                    // data model before InsertDb, so the stored row points at its template,
                    // submission and parent group.
                    if (childGroup.Template != null) childGroup.DataModel.TemplateKey = childGroup.Template.ID;
                    childGroup.SortOrder = _nodeGroup.LastChildSortOrder + 1;

                    childGroup.DataModel.SubmissionKey = _nodeGroup.DataModel.SubmissionKey;
                    childGroup.DataModel.ParentKey = _nodeGroup.DataModel.NodeGroupKey;

                    MetaDataCollection metaDatas = childGroup.Properties as MetaDataCollection;
                    if (metaDatas != null)
                    {
                        // Name and product entries are added only when non-null, so the order
                        // numbers can skip. The product name comes from the product, not from the
                        // excipient.
                        if (excipient.Name != null)
                            metaDatas.Add(CreateMetaDataWithParam(childGroup, _metadataVariable.Excipient,
                                excipient.Name, 1));
                        if (product.Name != null)
                            metaDatas.Add(CreateMetaDataWithParam(childGroup, _metadataVariable.Product, product.Name,
                                2));
                        metaDatas.Add(CreateMetaDataWithParam(childGroup, _metadataVariable.ExcipientMetadataFolderName,
                            excipient.FolderName, 3));

                        childGroup.Properties = metaDatas;
                    }
                    childGroup.Properties = metaDatas;
                    childGroup.InsertDb();

                    // As in the array overload, the child joins the parent's collection. The
                    // refresh below casts the parent directly, so a parent that is not the
                    // concrete NodeGroup throws instead of skipping the refresh.
                    var instance = _nodeGroup.NodeGroups as NodeGroupCollection;
                    if (instance != null) instance.Add(childGroup);
                    _nodeGroup.NodeGroups = instance;
                    // refresh the node relation
                    ((NodeGroup) (childGroup.ParentGroup)).RefreshRelation();
                }
            }
        }

        #endregion Functions
    }
}
