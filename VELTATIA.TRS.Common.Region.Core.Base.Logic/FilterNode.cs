/*
 * Represents one row of a filter's node list and moves that row to and from the database through a
 * lazily resolved repository. Rows are read as DataRows and turned into IFilterNode instances via
 * Data2Object; each instance comes from the injected CreateFilterNode factory, so it gets its own
 * dependencies. The insert, update and delete methods act on DataModel, so Data2Object or a caller
 * must set it first.
 */
using System;
using System.Collections;
using VELTATIA.TRS.Cache;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using Unity;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class FilterNode : IFilterNode, IWCFObject<EctdFilternode>
    {
        private IDBFilterNodeRepository _dbFilterNodeRepository;

        [Dependency]
        public Func<IDBFilterNodeRepository> GetDbFilterNodeRepository { get; set; }

        /// <summary>
        /// The factory runs on first access, and the result is cached for later calls.
        /// </summary>
        protected IDBFilterNodeRepository DbFilterNodeRepository
        {
            get
            {
                if (_dbFilterNodeRepository == null && GetDbFilterNodeRepository != null)
                {
                    _dbFilterNodeRepository = GetDbFilterNodeRepository();
                }

                return _dbFilterNodeRepository;
            }
        }

        [Dependency]
        public Func<IFilterNode> CreateFilterNode { get; set; }

        #region IWCFObject Members

        public EctdFilternode DataModel { get; set; } = new EctdFilternode();

        #endregion IWCFObject Members


        /// <summary>
        /// No rows gives null rather than an empty collection, so callers must check for null
        /// before iterating.
        /// </summary>
        public CollectionBase GetFilterNodes(long filterKey)
        {
            var fNodes = DbFilterNodeRepository.GetFilterNodes(filterKey);
            if (fNodes.Tables[0].Rows.Count == 0)
                return null;

            var fCol = new FilterNodeCollection();
            foreach (System.Data.DataRow row in fNodes.Tables[0].Rows)
            {
                var fNode = CreateFilterNode();
                fNode.Data2Object(row);
                fCol.Add(fNode);
            }
            return fCol;
        }

        /// <summary>
        /// Each row is deleted through its own DeleteDb call, one repository delete per row. A
        /// filter with no rows does nothing.
        /// </summary>
        public void DeleteAll(long filterKey)
        {
            var fNodes = DbFilterNodeRepository.GetFilterNodes(filterKey);
            foreach (System.Data.DataRow row in fNodes.Tables[0].Rows)
            {
                var fNode = CreateFilterNode();
                fNode.Data2Object(row);
                fNode.DeleteDb();
            }
        }

        #region IWCFObject Members

        public void InsertDb()
        {
            DbFilterNodeRepository.AddNew(DataModel);
        }

        /// <summary>
        /// The row is identified by the pair of filter key and template node ID, so any other
        /// fields in DataModel are ignored here.
        /// </summary>
        public void DeleteDb()
        {
            DbFilterNodeRepository.DeleteByFilterKeyAndTemplateNodeId(Convert.ToInt64(DataModel.FilterKey), DataModel.TemplateNodeId);
        }

        public void UpdateDb()
        {
            DbFilterNodeRepository.Update(DataModel);
        }

        /// <summary>
        /// DataModel is replaced with a new object built from two columns only, and that same
        /// object is returned. The row must contain the columns TemplateNodeID and FilterKey.
        /// </summary>
        public EctdFilternode Data2Object(System.Data.DataRow row)
        {
            var tNode = new EctdFilternode
            {
                TemplateNodeId = Convert.ToString(row["TemplateNodeID"]),
                FilterKey = Convert.ToInt64(row["FilterKey"])
            };
            DataModel = tNode;
            return tNode;
        }

        #endregion IWCFObject Members
    }
}
