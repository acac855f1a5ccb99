using System;

namespace VELTATIA.TRS.Common.AuditTrail.Interface
{
    /// <summary> One audit trail entry: code, subject and additional information. </summary>
    public interface IHistory
    {
        string Code { get; set; }
        long SubjectId { get; set; }
        int SubjectType { get; set; }
        string AdditionalInfo { get; set; }
        string ChangeReason { get; set; }
        DateTime LogDate { get; set; }
        string UserName { get; set; }
        DateTime CreateDate { get; set; }
        DateTime ModifyDate { get; set; }
    }
}
