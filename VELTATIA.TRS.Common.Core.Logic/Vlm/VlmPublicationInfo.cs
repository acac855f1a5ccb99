/*
 * Builds one record per publication key: whether it is hybrid, whether a job for it is still
 * queued, its publish date and its per-node history, and then rates a single node against that
 * record. GetPublicationInfo reads publication history for two action codes in a fixed order. The
 * first pass seeds hybrid entries, and the second fills in dates and node data for them or adds
 * non-hybrid entries; entries left without node data are dropped. GetAllPublicationNodeInfo
 * supplies the node data, and GetNodeStatus turns one PublicationInfo and a node key into a
 * PubNodeEffective value. Missing dates are stored as DateTime.MinValue, which GetNodeStatus
 * treats as absent.
 */
using System;
using System.Collections;
using System.Data;

using Unity;

using VELTATIA.TRS.WCF.DB;
using VELTATIA.TRS.WCF.DB.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
	/// <summary>
	/// Summary description for VlmPublicationInfo.
	/// </summary>
	public class VlmPublicationInfo
	{
        [Dependency()]
        public Func<IDBPublicationHistoryRepository> GetDBPublicationHistoryRepository { get; set; }

        [Dependency()]
        public Func<IDBJobQueueRepository> GetDBJobQueueRepository { get; set; }

        [Dependency()]
        public Func<IDBNodeRepository> GetDBNodeRepository { get; set; }

        /// <summary>
        /// A publicationKey of -1 or below loads every publication, and any other value keeps only
        /// rows for that key; the result maps each publication key to its PublicationInfo.
        /// </summary>
        public Hashtable GetPublicationInfo(long publicationKey)
        {
            Hashtable publicationInfos = new Hashtable();

            // Get Hybrid Publication Info from PublicationHistory Table
            long ActionCode = 7016;
            DataSet ds = GetDBPublicationHistoryRepository().GetAllPublicationHistoryInfo(ActionCode);
            string currentSegment = $"GetPublicationInfo : Search hybrid Publication history | ActionCode :{ActionCode}, Publication Key";
           
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                long pubKey = Convert.ToInt64(row["PUBLICATION_KEY"]);

                if (publicationKey > -1 && publicationKey != pubKey)
                    continue;

                PublicationInfo pubInfo = new PublicationInfo();

                pubInfo.PublicationKey = Convert.ToInt64(row["PUBLICATION_KEY"]);
                pubInfo.IsHybrid = true;

                // Hashtable.Add throws on a repeated key, so the first query must return each
                // publication at most once.
                publicationInfos.Add(pubInfo.PublicationKey, pubInfo);
            }

            // Get Publication Info from PublicationHistory Table
            ActionCode = 7017;
            ds = GetDBPublicationHistoryRepository().GetAllPublicationHistoryInfo(ActionCode);
            currentSegment = string.Format("GetPublicationInfo : Search normal & hybrid Publication history | ActionCode :{0}, Publication Key", ActionCode, publicationKey);

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                long pubKey = Convert.ToInt64(row["PUBLICATION_KEY"]);
                PublicationInfo pubInfo = null;

                if (publicationKey > -1 && publicationKey != pubKey)
                    continue;

                // The order of the passes matters: only keys seeded by the first pass are handled
                // as hybrid here, and all others fall through to the non-hybrid branch below.
                if (publicationInfos.ContainsKey(pubKey))
                {
                    pubInfo = (PublicationInfo)publicationInfos[pubKey];

                    bool isFinal = false;

                    // When a job key exists and the queue returns a row, the job status decides:
                    // New or Running marks the publication as queued, and END_DATE becomes the
                    // publish date only for a Succeeded job, otherwise MinValue; isFinal then
                    // blocks the fallback below.
                    if (row["MAX_JOB_KEY"] != DBNull.Value)
                    {
                        currentSegment = "GetPublicationInfo : Search JobQueue start";
                        long jobKey = Convert.ToInt64(row["MAX_JOB_KEY"]);

                        DataSet dsPubHis = GetDBJobQueueRepository().GetPublicationInQueueInfo(jobKey);

                        if (dsPubHis != null && dsPubHis.Tables[0] != null && dsPubHis.Tables[0].Rows.Count > 0)
                        {
                            DataRow rowPubHis = dsPubHis.Tables[0].Rows[0];
                            int nStatus = Convert.ToInt32(rowPubHis["JOB_STATUS"]);
                            bool isFailed = (nStatus == (int)JobStatus.Failed || nStatus == (int)JobStatus.Cancelled);

                            pubInfo.IsQueue = (nStatus == (int)JobStatus.New || nStatus == (int)JobStatus.Running);

                            if (rowPubHis["END_DATE"] != DBNull.Value && nStatus == (int)JobStatus.Succeeded)
                                pubInfo.PublishedDate = Convert.ToDateTime(rowPubHis["END_DATE"]);
                            else
                                pubInfo.PublishedDate = DateTime.MinValue;

                            isFinal = true;
                        }

                        currentSegment = "GetPublicationInfo : Search JobQueue end";
                    }

                    // Without a job row, the history row's ACTION_DATE becomes the publish date
                    // and the publication is not treated as queued.
                    if (!isFinal)
                    {
                        pubInfo.IsQueue = false;

                        if (row["ACTION_DATE"] != DBNull.Value)
                            pubInfo.PublishedDate = Convert.ToDateTime(row["ACTION_DATE"]);
                        else
                            pubInfo.PublishedDate = DateTime.MinValue;
                    }

                    // Setting nodeInfo here is what keeps this hybrid entry out of the cleanup at
                    // the end.
                    pubInfo.nodeInfo = GetAllPublicationNodeInfo(pubInfo.PublicationKey);
                    continue;
                }

                pubInfo = new PublicationInfo();

                pubInfo.PublicationKey = pubKey;
                pubInfo.IsHybrid = false;
                pubInfo.IsQueue = false;

                if (row["ACTION_DATE"] != DBNull.Value)
                    pubInfo.PublishedDate = Convert.ToDateTime(row["ACTION_DATE"]);
                else
                    pubInfo.PublishedDate = DateTime.MinValue;

                pubInfo.nodeInfo = GetAllPublicationNodeInfo(pubInfo.PublicationKey);

                // A non-hybrid key that appears twice in this query makes Add throw.
                publicationInfos.Add(pubInfo.PublicationKey, pubInfo);
            }

            // Remove Garbage Hybrid PublicationInfo
            foreach (PublicationInfo pi in new ArrayList(publicationInfos.Values))
            {
                if (pi.nodeInfo == null)
                    publicationInfos.Remove(pi.PublicationKey);
            }

            currentSegment = "GetPublicationInfo : Search Publication history end";

            return publicationInfos;
        }

        public int GetNodeStatus(PublicationInfo pubInfo, long nodeKey)
        {
            string currentSegment = $"Call GetNodeStats nodeKey[{nodeKey}]";

            // A missing node table, or a node absent from it, both mean unpublished; a non-hybrid
            // publication that has the node is always Published_Effective.
            if (pubInfo.nodeInfo == null)
                return (int)PubNodeEffective.UnPublished;

            if(!pubInfo.nodeInfo.ContainsKey(nodeKey))
                return (int)PubNodeEffective.UnPublished;

            if (!pubInfo.IsHybrid)
            {
                return (int)PubNodeEffective.Published_Effective;
            }
            else
            {
                int result = -1;

                PublicationNodeInfo pi = (PublicationNodeInfo)pubInfo.nodeInfo[nodeKey];

                bool isQueue = pubInfo.IsQueue;
                DateTime pubDate = pubInfo.PublishedDate;
                DateTime queDate = pi.LastQueueDate;
                DateTime modDate = pi.LastModifiedDate;

                currentSegment = $"Found publication pubKey[{pubInfo.PublicationKey}] nodeKey[{nodeKey}]";

                // For hybrid publications a queued job comes first; otherwise a missing publish or
                // queue date gives Publishing_Complete, a change strictly after the publish date
                // gives Modified_Effective, and anything else gives Published_NotEffective. For
                // example, published 10:00, queued 09:00 and modified 11:00 gives
                // Modified_Effective, while modified at exactly 10:00 gives
                // Published_NotEffective.
                if (isQueue)
                {
                    result = (int)PubNodeEffective.Publishing_Effective;
                }
                else
                {
                    if(pubDate == DateTime.MinValue || queDate == DateTime.MinValue)
                    {
                        result = (int)PubNodeEffective.Publishing_Complete;
                    }
                    else if(modDate > pubDate)
                    {
                        result = (int)PubNodeEffective.Modified_Effective;
                    }
                    else
                    {
                        result = (int)PubNodeEffective.Published_NotEffective;
                    }
                }

                currentSegment = $"return value [{result}]";

                return result;
            }
        }

        /// <summary>
        /// Loads node history for one publication, filtered by the two action codes passed to the
        /// repository, into a table keyed by TREENODEKEY; a repeated node key makes Add throw, and
        /// the result is empty but never null when no rows come back.
        /// </summary>
        private Hashtable GetAllPublicationNodeInfo(long publicationKey)
        {
            long ActionMove2pub = 9011;
            long ActionAutoArch = 9002;
            Hashtable result = new Hashtable();

            DataSet ds = GetDBNodeRepository().GetAllPublicationNodeInfo(ActionMove2pub, ActionAutoArch, publicationKey);
            string currentSegment = "GetAllPublicationNodeInfo : publication node history start";

            foreach (DataRow row in ds.Tables[0].Rows)
            {
                PublicationNodeInfo pni = new PublicationNodeInfo();

                pni.NodeKey = Convert.ToInt64(row["TREENODEKEY"]);

                // Null dates become MinValue; a MinValue queue date makes GetNodeStatus report
                // Publishing_Complete for a hybrid publication that is not queued.
                if (row["LAST_QUEUED_DATE"] != DBNull.Value)
                    pni.LastQueueDate = Convert.ToDateTime(row["LAST_QUEUED_DATE"]);
                else
                    pni.LastQueueDate = DateTime.MinValue;

                if (row["LAST_MODIFIED_DATE"] != DBNull.Value)
                    pni.LastModifiedDate = Convert.ToDateTime(row["LAST_MODIFIED_DATE"]);
                else
                    pni.LastModifiedDate = DateTime.MinValue;

                result.Add(pni.NodeKey, pni);
            }

            currentSegment = "GetAllPublicationNodeInfo : publication node history end";

            return result;
        }
       
    }
}
