/*
 * Models for a widget that counts files per sequence. The DB row covers one leaf: its keys, title,
 * status, numeric sequence, region, href, operation text, LeafType and lifecycle origin. The
 * response holds the selected sequence and a list of named totals. The request holds a widget name
 * and request items.
 */
using VELTATIA.TRS.Common.Data.Interface.Enums;
using System.Collections.Generic;
using System.ComponentModel;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models.Widgets.NumberOfFilesInSequenceWidget
{
    public class NumberOfFilesInSequenceDBModel
    {
        public long ApplicationKey { get; set; }
        public long LeafNodeKey { get; set; }
        public long FolderNodeKey { get; set; }
        public long SubmissionKey { get; set; }
        public string Title { get; set; }
        public long LeafNodeStatus { get; set; }
        /// <summary>
        /// The sequence is a long here, while SelectSequence in the response is a string.
        /// </summary>
        public long SequenceNumber { get; set; }
        public string Region { get; set; }
        public string XlinkHref { get; set; }
        public string Operation { get; set; }
        public LeafType LeafType { get; set; }
        public long LifecycleOrigin { get; set; }
    }

    public class NumberOfFilesInSequenceModel
    {
        public string SelectSequence { get; set; }
        /// <summary>
        /// Starts as an empty list, not null, so a new instance can be added to or iterated without
        /// a null check; the request's Items works the same way.
        /// </summary>
        public List<NumberOfFilesReponseItem> Items { get; set; } = new List<NumberOfFilesReponseItem>();
    }

    public class NumberOfFilesReponseItem
    {
        public string Name { get; set; }
        public long Total { get; set; }
    }

    public class NumberOfFilesInSequenceRequest
    {
        /// <summary>
        /// DefaultValue only records a default for tools that read the attribute; it does not
        /// assign the property, which stays null until set.
        /// </summary>
        [DefaultValue("")]
        public string WidgetName { get; set; }
        public List<NumberOfFilesRequestItem> Items { get; set; } = new List<NumberOfFilesRequestItem>();
    }
}
