/*
 * Wraps one leaf-relation row (an LmLeafrelation model) with typed properties, repository-backed
 * insert, update and delete, and lookups that find the target leaf for a link and source leaf.
 * Every property reads and writes DataModel directly, so replacing DataModel changes what all of
 * them report. Lookups get the repository and helper objects from injected factory delegates, read
 * the first table of the returned DataSet, and usually map its first row into a fresh instance
 * through Db2Object. Relate builds on SelectSingleRelation to insert a missing relation or
 * retarget an existing one.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Utility.Helper.Extensions;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using System;
using System.Collections;
using System.Data;
using System.Linq;
using Unity;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    [Serializable]
    public class VlmLeafRelation : IdObject, IDbObject, IWCFObject<LmLeafrelation>
    {
        /// <summary>
        /// Sole backing store for every property; it starts as an empty model so properties can be
        /// set before anything is loaded.
        /// </summary>
        public LmLeafrelation DataModel { get; set; } = new LmLeafrelation();
        [InjectionConstructor]
        public VlmLeafRelation()
        {
        }

        /// <summary>
        /// ID and LeafRelationKey are two views of the same model field, so setting either changes
        /// both.
        /// </summary>
        public override long ID
        {
            get
            {
                return DataModel.LeafRelationKey;
            }
            set
            {
                DataModel.LeafRelationKey = value;
            }
        }
        public long LeafRelationKey
        {
            get
            {
                return DataModel.LeafRelationKey;
            }
            set
            {
                DataModel.LeafRelationKey = value;
            }
        }
        /// <summary>
        /// The getter takes .Value, so a model with no product key throws
        /// InvalidOperationException; the setter narrows to int, and Convert.ToInt32 throws
        /// OverflowException above int.MaxValue.
        /// </summary>
        public long ProductKey
        {
            get
            {
                return DataModel.ProductKey.Value;
            }
            set
            {
                DataModel.ProductKey = Convert.ToInt32(value);
            }
        }
        /// <summary>
        /// Stored as int and widened on read; values outside int range throw OverflowException in
        /// the setter.
        /// </summary>
        public long Type
        {
            get
            {
                return DataModel.Type;
            }
            set
            {
                DataModel.Type = Convert.ToInt32(value);
            }
        }
        public long LinkKey
        {
            get
            {
                return DataModel.LinkKey;
            }
            set
            {
                DataModel.LinkKey = value;
            }
        }
        public long SourceLeafKey
        {
            get
            {
                return DataModel.SourceLeafKey;
            }
            set
            {
                DataModel.SourceLeafKey = value;
            }
        }


        /// <summary>
        /// Reading throws InvalidOperationException when the model's target key is null.
        /// </summary>
        public long TargetLeafKey
        {
            get
            {
                return DataModel.TargetLeafKey.Value;
            }
            set
            {
                DataModel.TargetLeafKey = value;
            }
        }

        /// <summary>
        /// Filled by Unity property injection; each method invokes these delegates when it needs a
        /// repository, product helper or new relation.
        /// </summary>
        [Dependency]
        public Func<IDBLeafRelationRepository> GetDBLeafRelationRepository { get; set; }
        [Dependency]
        public Func<VlmProducts> CreateVcmProducts { get; set; }
        [Dependency]
        public Func<VlmLeafRelation> CreateVcmLeafRelation { get; set; }

        /// <summary>
        /// The repository's key is written into ID, which also stores it in DataModel. If the
        /// repository is not an IRepository&lt;LmLeafrelation&gt;, the cast yields null and the
        /// call throws NullReferenceException.
        /// </summary>
        public void InsertDb()
        {
            ID = (GetDBLeafRelationRepository() as IRepository<LmLeafrelation>).AddNew(DataModel).Value;
        }
        /// <summary>
        /// The given model replaces DataModel first, so it receives the generated key.
        /// </summary>
        public void InsertDb(LmLeafrelation leafRelation)
        {
            DataModel = leafRelation;
            this.InsertDb();
        }
        public void DeleteDb(LmLeafrelation leafRelation)
        {
            DataModel = leafRelation;
            DeleteDb();
        }
        /// <summary>
        /// Afterwards ID holds whatever value Delete returns, not necessarily the deleted key.
        /// </summary>
        public void DeleteDb()
        {
            ID = (GetDBLeafRelationRepository() as IRepository<LmLeafrelation>).Delete(DataModel.LeafRelationKey).Value;
        }
        public void UpdateDb(LmLeafrelation leafRelation)
        {
            DataModel = leafRelation;
            UpdateDb();
        }
        public void UpdateDb()
        {
            ID = (GetDBLeafRelationRepository() as IRepository<LmLeafrelation>).Update(DataModel).Value;
        }
        /// <summary>
        /// Column names must match these exactly. A DBNull value makes Convert.ToInt64 throw
        /// InvalidCastException. ProductKey and Type pass through their narrowing setters.
        /// </summary>
        public void Db2Object(DataRow row)
        {
            ID = Convert.ToInt64(row["LeafRelationKey"]);
            ProductKey = Convert.ToInt64(row["ProductKey"]);
            Type = Convert.ToInt64(row["Type"]);
            LinkKey = Convert.ToInt64(row["LinkKey"]);
            SourceLeafKey = Convert.ToInt64(row["SourceLeafKey"]);
            TargetLeafKey = Convert.ToInt64(row["TargetLeafKey"]);
        }
        /// <summary>
        /// Uses the same keys as Db2Object, so the two round-trip. A null product or target key in
        /// the model throws here.
        /// </summary>
        public Hashtable Object2Db()
        {
            Hashtable hash = new Hashtable();
            hash["LeafRelationKey"] = ID;
            hash["ProductKey"] = ProductKey;
            hash["Type"] = Type;
            hash["LinkKey"] = LinkKey;
            hash["SourceLeafKey"] = SourceLeafKey;
            hash["TargetLeafKey"] = TargetLeafKey;
            return hash;
        }

        /// <summary>
        /// Returns 0 when nothing matches; when several rows match, only the first counts. Example:
        /// rows with targets 12 and 15 give 12.
        /// </summary>
        public long GetTargetLeafNodeKey(long type, long linkKey, long sourceLeafKey)
        {
            DataSet dataset = GetDBLeafRelationRepository().GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf(type, linkKey, sourceLeafKey);
            DataRowCollection rows = dataset.Tables[0].Rows;

            if (rows.Count == 0)
                return 0;

            VlmLeafRelation leafRelation = CreateVcmLeafRelation();
            leafRelation.Db2Object(rows[0]);
            return leafRelation.TargetLeafKey;
        }

        /// <summary>
        /// Reads TargetLeafKey straight from the row rather than through Db2Object, so other null
        /// columns in that row do not matter.
        /// </summary>
        public long GetTargetLeafNodeKey(string product, long type, long linkKey, long sourceLeafKey)
        {
            DataSet dataset = (GetDBLeafRelationRepository() as ILeafRelationDBAccess).GetTargetLeafNodeKey(product, type, linkKey, sourceLeafKey);
            DataRowCollection rows = dataset.Tables[0].Rows;

            if (rows.Count == 0)
            {
                return 0;
            }

            return Convert.ToInt64(rows[0]["TargetLeafKey"]);
        }

        /// <summary>
        /// The product name comes from the node. The query filters on link type, link ID and the
        /// node's ID, and the result is null when no row matches.
        /// </summary>
        public VlmLeafRelation SelectSingleRelation(ILink link, INode node)
        {
            VlmProducts vcmProducts = CreateVcmProducts();
            DataSet dataset = GetDBLeafRelationRepository().SelectSingleRelation(vcmProducts.GetProductNameByINode(node), link.Type, link.ID, node.ID);
            DataRowCollection rows = dataset.Tables[0].Rows;

            if (rows.Count == 0)
                return null;

            VlmLeafRelation leafRelation = CreateVcmLeafRelation();
            leafRelation.Db2Object(rows[0]);
            return leafRelation;
        }

        /// <summary>
        /// Only the node's product is used; the node's own ID is not part of the count.
        /// </summary>
        public int GetRelationCount(ILink link, INode node)
        {
            VlmProducts vcmProducts = CreateVcmProducts();
            return GetDBLeafRelationRepository().GetRelationCount(
                    vcmProducts.GetProductNameByINode(node),
                    link.Type,
                    link.ID);
        }
        /// <summary>
        /// Filters by the node's product, the node's ID and the container's group name.
        /// </summary>
        public long[] GetSourceLeafKeysWithLinksAndBookmarks(INode node, INodeContainer nodeContainer)
        {

            VlmProducts vcmProducts = CreateVcmProducts();

            var leafKeys = GetDBLeafRelationRepository().GetSourceLeafKeysWithLinksAndBookmarks(
                    vcmProducts.GetProductNameByINode(node),
                    node.ID,
                    nodeContainer.GroupName);
            return leafKeys.ToArray();
        }

        /// <summary>
        /// Returns null, never an empty collection, so callers must test for null before iterating.
        /// </summary>
        public DataRowCollection SelectALLTargetLeafNodeKey(long type, long sourceDocKey, long sourceLeafKey)
        {
            DataSet dataSet = GetDBLeafRelationRepository().SelectALLTargetLeafNodeKey(type, sourceDocKey, sourceLeafKey);
            DataRowCollection rows = dataSet.Tables[0].Rows;

            if (rows.Count > 0) return rows;

            return null;
        }

        /// <summary>
        /// Same null-for-empty rule as SelectALLTargetLeafNodeKey, filtering only by type and
        /// source document.
        /// </summary>
        public DataRowCollection SelectALLTargetLeafNodeKeyBySrcDocument(long type, long sourceDocKey)
        {
            DataSet dataSet = GetDBLeafRelationRepository().SelectALLTargetLeafNodeKeyBySrcDocument(type, sourceDocKey);
            DataRowCollection rows = dataSet.Tables[0].Rows;

            if (rows.Count > 0) return rows;

            return null;
        }

        /// <summary>
        /// A missing relation is inserted. An existing one is updated only when a target is given
        /// and differs. Example: stored target 5 with target node 7 updates to 7; a null target
        /// node leaves 5 unchanged.
        /// </summary>
        public void Relate(ILink link, INode sourceNode, INode targetNode)
        {
            VlmLeafRelation leafRelation = SelectSingleRelation(link, sourceNode);

            if (leafRelation == null)
            {   // create new
                leafRelation = CreateVcmLeafRelation();
                VlmProducts vcmProducts = CreateVcmProducts();
                // The product key is looked up by the source node's product name.
                leafRelation.ProductKey = vcmProducts.GetProductKey(vcmProducts.GetProductNameByINode(sourceNode), string.Empty);

                leafRelation.Type = link.Type;
                leafRelation.LinkKey = link.ID;
                leafRelation.SourceLeafKey = sourceNode.ID;
                // A null target is stored as 0.
                leafRelation.TargetLeafKey = targetNode == null ? 0 : targetNode.ID;
                leafRelation.InsertDb();
            }
            else
            {   // relation already exists
                if (targetNode != null)
                {
                    if (leafRelation.TargetLeafKey != targetNode.ID)
                    {
                        leafRelation.TargetLeafKey = targetNode.ID;
                        leafRelation.UpdateDb();
                    }
                }
            }
        }

        /// <summary>
        /// Runs the same query as GetTargetLeafNodeKey(type, linkKey, sourceLeafKey) but returns
        /// the relation's own key, with 0 meaning no match.
        /// </summary>
        public long GetLeafRelationKey(long type, long linkKey, long sourceLeafKey)
        {
            DataSet dataset = GetDBLeafRelationRepository().GetTargetLeafNodeKeyByTypeAndLinkAndSourceLeaf(type, linkKey, sourceLeafKey);
            DataRowCollection rows = dataset.Tables[0].Rows;

            if (rows.Count == 0)
                return 0;

            VlmLeafRelation leafRelation = CreateVcmLeafRelation();
            leafRelation.Db2Object(rows[0]);

            return leafRelation.LeafRelationKey;
        }

        /// <summary>
        /// Leaves this instance's DataModel untouched; it returns a new model built by the
        /// ConvertToModel extension.
        /// </summary>
        public LmLeafrelation Data2Object(DataRow row)
        {
            return row.ConvertToModel<LmLeafrelation>();
        }
    }
}
