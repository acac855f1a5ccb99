using System;
using System.Data;
using System.Reflection;
using log4net;
using Unity;
using VELTATIA.TRS.Common.Data.Logic;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    /// <summary>
    /// The eCTD submission look-ups of the link manager: which leaf of a lifecycle stands for a
    /// submission, and which rendition a leaf or a publishing node shows.
    /// </summary>
    [Serializable]
    public class VlmEctdSubmission : IdObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [Dependency]
        public Func<IDBLeafNodeRepository> GetDBLeafNodeRepository { get; set; }

        [Dependency]
        public Func<IDBNodeRepository> GetDBNodeRepository { get; set; }

        [InjectionConstructor]
        public VlmEctdSubmission()
        {
        }

        /// <summary>
        /// The leaf of the origin leaf's lifecycle that stands in the submission, with the rendition
        /// it shows; 0 (and rendition 0) when the lifecycle has no leaf there.
        /// </summary>
        public long GetLeafNodeByLifeCycleOrigin(long lifeCycleOriginLeafKey, long submissionKey, out long replacedRenditionKey)
        {
            replacedRenditionKey = 0;
            using (IDBLeafNodeRepository repository = GetDBLeafNodeRepository())
            {
                DataSet ds = repository.GetLeafNodeByLifeCycleOrigin(lifeCycleOriginLeafKey, submissionKey);
                if ((ds?.Tables.Count ?? 0) == 0 || ds.Tables[0].Rows.Count == 0)
                {
                    Log.DebugFormat("No leaf of lifecycle {0} in submission {1}", lifeCycleOriginLeafKey, submissionKey);
                    return 0;
                }

                DataRow row = ds.Tables[0].Rows[0];
                if (row.Table.Columns.Contains("DmsRenditionKey") && !row.IsNull("DmsRenditionKey"))
                {
                    replacedRenditionKey = Convert.ToInt64(row["DmsRenditionKey"]);
                }
                return Convert.ToInt64(row["LeafNodeKey"]);
            }
        }

        public long GetDmsRenditionKeyByLeafNodeKey(long leafNodeKey)
        {
            using (IDBLeafNodeRepository repository = GetDBLeafNodeRepository())
            {
                return repository.GetDmsRenditionKeyByLeafNodeKey(leafNodeKey);
            }
        }

        /// <summary>
        /// The rendition of a publishing node's document.
        /// </summary>
        public long GetDmsRenditionKeyByNodeKey(long nodeKey)
        {
            using (IDBNodeRepository repository = GetDBNodeRepository())
            {
                return repository.GetDmsRenditionKeyByPubNodeKey(nodeKey);
            }
        }

        public override void Dispose()
        {
            GetDBLeafNodeRepository = null;
            GetDBNodeRepository = null;
        }
    }
}
