/*
 * Locates a document through the Dms, Volume, id, version, content type and reference path fields.
 * LeafNodeKey defaults to -1 until a node is assigned.
 */
using System;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class VlmDmsInfoModel
    {
        public string Dms { get; set; }
        public string Volume { get; set; }
        public string InitialId { get; set; }
        public string FileId { get; set; }
        public string Version { get; set; }
        public string ContentType { get; set; }
        public string ReferencePath { get; set; }
        public long LeafNodeKey { get; set; } = -1;
    }
}
