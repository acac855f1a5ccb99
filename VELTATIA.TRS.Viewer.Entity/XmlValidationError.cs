namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>The submission validation results (Submission.ErrorCode) that mean the backbone could not be read.</summary>
    public enum XmlValidationError
    {
        CanNotReadXml = Job.ValidateSubmissionEnum.INVALID_XML_FORMAT,
        CanNotReadXmlRegion = Job.ValidateSubmissionEnum.MISSING_REGIONAL,
        DtdNotSupported = Job.ValidateSubmissionEnum.NOT_SUPPORTED_DTD,
        InvalidSequenceNumber = Job.ValidateSubmissionEnum.INVALID_SEQUENCE_NUMBER
    }
}
