/*
 * One submission sent through the gateway: ids and keys, sequence numbers in a single string,
 * type, status, center, dates, user names, a test flag and its status detail records.
 */
using System;
using System.Collections.Generic;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway
{
    public class ESGNextGenSubmission
    {
        public long Id { get; set; }                     
        public string CoreId { get; set; }               
        public long SubmissionKey { get; set; }          
        public long DossierKey { get; set; }             
        public string SequenceNumbers { get; set; }      
        public string SubmissionType { get; set; }       
        public string Status { get; set; }               
        public string Center { get; set; }              

        public string Description { get; set; }          
        public DateTime SubmittedDate { get; set; }
        /// <summary>
        /// Only LastUpdated can be null; an unset SubmittedDate reads DateTime.MinValue.
        /// </summary>
        public DateTime? LastUpdated { get; set; }       
        public string CreatedBy { get; set; }            
        public bool TestSubmission { get; set; }         
        /// <summary>
        /// This is a public field, not a property, and it starts as an empty list, so details can
        /// be added to a new instance right away.
        /// </summary>
        public List<ESGNextGenStatusDetail> StatusDetails = new List<ESGNextGenStatusDetail>();
        public string DossierName { get; set; }
        public string Region { get; set; }
        public string UpdatingBy { get; set; }
    }
}
