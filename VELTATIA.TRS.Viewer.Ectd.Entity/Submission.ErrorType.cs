using VELTATIA.TRS.Viewer.Entity.Job;

namespace VELTATIA.TRS.Viewer.Ectd.Entity
{
    public partial class Submission
    {
        /// <summary>The validation results (ErrorCode) a sequence that cannot be cached is logged by.</summary>
        public enum ErrorType
        {
            Invalid_Xml = ValidateSubmissionEnum.INVALID_XML_FORMAT,
            Cannot_Read_M1_Node = ValidateSubmissionEnum.MISSING_M1,
            Not_Supported_DTD = ValidateSubmissionEnum.NOT_SUPPORTED_DTD,
            SequenceNumber_Not_Match_With_Physical = ValidateSubmissionEnum.INVALID_SEQUENCE_NUMBER,
            Error_Getting_Value_From_Xml = ValidateSubmissionEnum.GetFileContentError
        }
    }
}
