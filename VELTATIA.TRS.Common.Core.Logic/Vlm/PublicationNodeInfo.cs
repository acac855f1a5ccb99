/*
 * Per-node publishing record holding a node key, queue and modification dates, and integer status
 * codes for normal and hybrid publishing.
 */
using System;

namespace VELTATIA.TRS.Common.Core.Logic.Vlm
{
    public class PublicationNodeInfo
    {
        public const int NoInformation = 0;
        public const int NormalPublished = 256;


        public const int HybridNotPublished = 4096;
        public const int HybridInQueue = 4097;
        /// <summary>
        /// 4352 is HybridNotPublished (4096) plus NormalPublished (256). The next two codes add 2
        /// and 4 to that sum.
        /// </summary>
        public const int HybridPublished = 4352;
        public const int HybridPublishedAndNotModified = 4352 + 2;
        public const int HybridPublishedAndModified = 4352 + 4;

        public long NodeKey;
        public DateTime LastQueueDate;
        public DateTime LastModifiedDate;

        public PublicationNodeInfo()
        {
            NodeKey = -1;
            LastQueueDate = DateTime.MinValue;
            LastModifiedDate = DateTime.MinValue;

        }
    }
}
