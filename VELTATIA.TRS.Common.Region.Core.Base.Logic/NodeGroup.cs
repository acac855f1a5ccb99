/*
 * Region-level node group that extends the core node group with child sort-order queries, a
 * position among matching siblings, depth-first leaf lookup and copying of metadata into the
 * database. It can be built empty, from a DataSet holding the node group and metadata tables, or
 * from another node group whose references it takes over. The members walk NodeGroups, Properties,
 * RootFolder and ParentGroup, so these need to be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class NodeGroup : Common.Core.Logic.NodeGroup
    {
        private DataSet _appDataset;
        private DataTable _metadataTable;
        private DataTable _nodegroupTable;


        private IClientRegion ClientRegion
        {
            get;
        }


        /// <summary>
        /// Highest SortOrder among the direct children, with a null SortOrder counted as 0. Because
        /// it starts at 0, a null or empty NodeGroups, or children with only negative orders, give
        /// 0. Example: children with 1.5, null and 3 give 3.
        /// </summary>
        public override double LastChildSortOrder
        {
            get
            {
                double lastSortOrder = 0;

                if (this.NodeGroups != null)
                {
                    foreach (INodeGroup sub in this.NodeGroups)
                    {
                        var sortOrder = sub.DataModel.SortOrder.GetValueOrDefault();
                        if (sortOrder > lastSortOrder)
                        {
                            lastSortOrder = sortOrder;
                        }
                    }
                }
                return lastSortOrder;
            }
        }

        /// <summary>
        /// 1-based position of this node among those siblings under ParentGroup that share its
        /// template ID and whose metadata equals this node's on every name both carry.
        /// "Manufacturer" is ignored, and names missing here don't count as a difference. Example:
        /// siblings A, B and C (this node) share the template, and only A and C match, so ids is
        /// [A, C] and the result is 2. If this node's key is not in the list, the result is the
        /// list's length.
        /// </summary>
        public override int ManuCount
        {
            get
            {
                var ids = new ArrayList();
                foreach (INodeGroup ng in ParentGroup.NodeGroups)
                {
                    if (ng.Template.ID == this.Template.ID)
                    {
                        bool difference = false;
                        foreach (IMetaData metadata in ng.Properties)
                        {
                            if (metadata.Name == "Manufacturer") continue;
                            var collection = this.Properties as MetaDataCollection;
                            if (collection == null) continue;
                            var currMetadata = collection.GetMetaData(metadata.Name);
                            if (currMetadata == null) continue;

                            if (metadata.Value != currMetadata.Value)
                            {
                                difference = true;
                                break;
                            }
                        }
                        if (!difference) ids.Add(ng.DataModel.NodeGroupKey);
                    }
                }

                int index = 0;
                foreach (long  id in ids)
                {
                    index++;
                    if (id == this.DataModel.NodeGroupKey)
                    {
                        break;
                    }
                }

                return index;
            }
        }
        

        /// <summary>
        /// Orders children by template title, using the SortOrder text when a child has no
        /// template, then by SortOrder within equal keys.
        /// </summary>
        public override IEnumerable<INodeGroup> SortedByTemplateTitleSortOrder
        {
            get
            {
                Func<INodeGroup, string> func =
                    nodeGroup =>
                    {
                        if (nodeGroup.Template == null)
                        {
                            return $"{nodeGroup.DataModel.SortOrder}";
                        }
                        else
                        {
                            return nodeGroup.Template.Title;
                        }
                    };

                var items = ((NodeGroupCollection)NodeGroups).GetSortedNodeGroups(func)
                    .ThenBy(ng => ng.DataModel.SortOrder);
                return items;
            }
        }



        public NodeGroup()
        {
        }


        /// <summary>
        /// The DataSet has to contain "ectd_metadata" and "ectd_nodegroup". Setting their
        /// DefaultView sort changes the views of that shared DataSet for every other reader too.
        /// </summary>
        public NodeGroup(DataSet ds, bool isVirtual = false)
            : base()
        {
            _appDataset = ds;
            _metadataTable = ds.Tables["ectd_metadata"];
            _metadataTable.DefaultView.Sort = "nodegroupkey";
            _nodegroupTable = ds.Tables["ectd_nodegroup"];
            _nodegroupTable.DefaultView.Sort = "submissionkey,parentkey";
            IsVirtual = isVirtual;
        }

        /// <summary>
        /// Takes over the owner submission, template, children, parent, data model, properties and
        /// root folder of param.
        /// </summary>
        public NodeGroup(INodeGroup param)
            : base()
        {
            OwnerSubmission = param.OwnerSubmission;
            Template = param.Template;
            NodeGroups = param.NodeGroups;
            ParentGroup = param.ParentGroup;
            DataModel = param.DataModel;
            Properties = param.Properties;
            RootFolder = param.RootFolder;
        }

        /// <summary>
        /// Depth-first search: first this node's root folder, then each child recursively in
        /// collection order. The first match wins, and null means no match anywhere below.
        /// </summary>
        public override ILeafObject SelectLeaf(string leafId)
        {
            if (this.RootFolder != null)
            {
                var leaf = this.RootFolder.SelectLeaf(leafId);
                if (leaf != null) return leaf;
            }

            foreach (INodeGroup subNg in this.NodeGroups)
            {
                var leaf = subNg.SelectLeaf(leafId);
                if (leaf != null) return leaf;
            }

            return null;
        }


        /// <summary>
        /// Appends one new metadata entry per source entry, numbered upward from the current
        /// MaxOrder + 1. Each entry is inserted into the database before it is added to Properties.
        /// Names already present are not merged. Example: MaxOrder 4 and two source entries give
        /// orders 5 and 6.
        /// </summary>
        public override void CopyPropertiesFrom(INodeGroup sourceNodeGroup)
        {
            long seq = ((MetaDataCollection)Properties).MaxOrder + 1;
            foreach (IMetaData metadata in sourceNodeGroup.Properties)
            {
                IMetaData newMetadata = new MetaData(this, metadata.Name, metadata.Value, seq++);
                newMetadata.InsertDb();
                var properties = (MetaDataCollection)Properties;
                properties.Add(newMetadata);
                Properties = properties;
            }
        }

    }
}
