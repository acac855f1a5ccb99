/*
 * Pairs an upload's chunk metadata with a DmsInfo.
 */
using VELTATIA.TRS.Common.PDF.Logic;

namespace VELTATIA.TRS.API.Core.Models
{
    public class CombineChunkModel
    {
        public ChunkMetadataModel ChunkMetadata { get; set; }

        public DmsInfo DmsInfo { get; set; }
    }
}
