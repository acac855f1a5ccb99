using System;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
    /// <summary>
    /// This interface defines operations that enable post-publishing processes to log auditing information.
    /// 
    /// Use logPublicationModified when a publication is modified
    /// Use logVolumeModified when a volume is modified
    /// Use logNodeModified when a node is modified
    /// </summary>
    public interface IPublishProcessAuditLogger
    {
        /// <summary>
        /// Log that a publication has been modified
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="pubName"></param>
        /// <param name="pubTypeName"></param>
        /// <param name="productName"></param>
        /// <param name="categoryName"></param>
        void LogPublicationModified(long pubId, String pubName, String pubTypeName, String productName, String categoryName);

        /// <summary>
        /// Log that a volume has been modified
        /// </summary>
        /// <param name="pubId"></param>
        /// <param name="volName"></param>
        /// <param name="pubName"></param>
        /// <param name="pubTypeName"></param>
        /// <param name="productName"></param>
        /// <param name="categoryName"></param>
        void LogVolumeModified(long pubId, String volName, String pubName, String pubTypeName, String productName, String categoryName);

        /// <summary>
        /// Log that a node has been modified
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="nodeType"></param>
        /// <param name="pubName"></param>
        /// <param name="nodeName"></param>
        /// <param name="userName"></param>
        void LogNodeModified(long nodeId, String nodeType, String pubName, String nodeName, String userName);
    }
}
