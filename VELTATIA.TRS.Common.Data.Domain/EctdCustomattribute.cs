/*
 * Stores one custom string value for a DMS attribute, optionally tied to a submission key.
 */
namespace VELTATIA.TRS.Common.Data.Domain
{
    public class EctdCustomattribute
    {
        public long CustomAttributeKey { get; set; }
        public long? SubmissionKey { get; set; }
        public string DmsAttribute { get; set; }
        public string CustomValue { get; set; }
    }
}
