/*
 * Audit record of one action on a hyperlink: the user in UserId, the time in Actiondatetime, the
 * action and changed item, and the document. Action, ChangedItem and Contenttype are numeric codes
 * that this class does not define, and Actiondatetime cannot be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace VELTATIA.TRS.Common.Data.Domain
{
    public class LmHyperlinkAudittrail
    {
        public long AudittrailKey { get; set; } // AudittrailKey (Primary key)
        public long HyperlinkKey { get; set; } // HyperlinkKey
        public long DocumentKey { get; set; } // DocumentKey
        public string UserId { get; set; } // UserId (length: 256)
        public long Action { get; set; } // Action
        public DateTime Actiondatetime { get; set; } // Actiondatetime
        public long ChangedItem { get; set; } // ChangedItem
        public string Description { get; set; } // Description
        public long Contenttype { get; set; } // Contenttype
        public string Appcategory { get; set; } // Appcategory (length: 128)
    }
}
