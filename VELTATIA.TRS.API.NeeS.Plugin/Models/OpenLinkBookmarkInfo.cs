/*
 * Extends DmsVlmInfo with publication, target node and stream identifiers; the Range attributes
 * make validation reject ids below 1.
 */
using VELTATIA.TRS.Common.PDF.Vlm.Models;
using System;
using System.ComponentModel.DataAnnotations;

namespace VELTATIA.TRS.API.NeeS.Plugin.Models
{
    public class OpenLinkBookmarkInfo : DmsVlmInfo
    {
        [Range(1, Int64.MaxValue)]
        public long PublicationId { get; set; }
        [Range(1, Int64.MaxValue)]
        public long TargetNodeId { get; set; }
        public string StreamId { get; set; }
    }
}
