using System.Collections.Generic;
using System.Data;

namespace VELTATIA.TRS.API.Viewer.Plugin.Models.DossierView
{
    /// <summary>
    /// To get the basic tmf audit details as a list
    /// </summary>
    public class BasicTMFAudit
    {
        /// <summary>
        /// One attribute name and value pair from the basic audit.
        /// </summary>
        public string AttributeName { get; set; }
        public string AttributeValue { get; set; }
    }

    /// <summary>
    /// Document Audit Trail model
    /// </summary>
    public class DocumentAuditTrail
    {
        /// <summary>
        /// Names a document whose audit trail is asked for.
        /// </summary>
        public long DossierKey { get; set; }
        /// <summary>
        /// DMS object id of the document.
        /// </summary>
        public string DmsObjId { get; set; }
        public string LeafId { get; set; }
        public string SequenceNumber { get; set; }
        /// <summary>
        /// Path of the selected node in the tree.
        /// </summary>
        public string SelectedNodePath { get; set; }
        /// <summary>
        /// Node type and template ids pick out the node in the template.
        /// </summary>
        public string NodeType { get; set; }
        public string TemplateNodeId { get; set; }
        public string ParentTemplateNodeId { get; set; }
        public string NodeName { get; set; }
        public string moduleNumber { get; set; }
        public string DossierType { get; set; }
    }

    /// <summary>
    /// Audit Trail All model
    /// </summary>
    public class DocumentAuditTrailAll
    {
        /// <summary>
        /// Name and value pairs from the basic audit.
        /// </summary>
        public List<BasicTMFAudit> basicTMFAudits { get; set; }
        
        /// <summary>
        /// First datatable get from getDocumentChangeData
        /// </summary>
        public DataTable changeStatusTable { get; set; }

        /// <summary>
        /// Second datatable get from getSysGenData
        /// </summary>
        public DataTable sysGenDatatable { get; set; }
    }
}
