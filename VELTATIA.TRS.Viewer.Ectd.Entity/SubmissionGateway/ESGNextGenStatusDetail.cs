/*
 * One status record for a gateway submission, holding AckType, subject, addresses, file type and
 * counts, total size, two timestamps, a raw content path and a company name.
 */
using System;

namespace VELTATIA.TRS.Viewer.Ectd.Entity.SubmissionGateway
{
    public class ESGNextGenStatusDetail
    {
        public long SubmissionGatewayId { get; set; }
        public string AckType { get; set; }
        public string Subject { get; set; }

        public string FromAddress { get; set; }
        public string ToAddress { get; set; }
        public string FileType { get; set; }
        public int FileCountIdentified { get; set; }
        public int FileCountReceived { get; set; }
        /// <summary>
        /// Size is kept as text, so any sum or comparison needs parsing first.
        /// </summary>
        public string TotalFileSize { get; set; }
        /// <summary>
        /// Both timestamps are non-nullable and read DateTime.MinValue when never set.
        /// </summary>
        public DateTime OriginationDateTime { get; set; }
        public DateTime CenterReceiptDateTime { get; set; }
        public string RawContentPath { get; set; }
        public string CompanyName { get; set; }
    }
}
