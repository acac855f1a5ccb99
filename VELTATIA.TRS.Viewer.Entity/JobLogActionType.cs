namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// The action a caching log entry records; the failed checks of a sequence are named as the
    /// <see cref="JobError"/> codes.
    /// </summary>
    public static class JobLogActionType
    {
        public const string Create = "Create";
        public const string Modify = "Modify";
        public const string UpdateCorrespondence = "UpdateCorrespondence";
        public const string InvalidXml = JobError.InvalidXml;
        public const string DtdNotSupportXml = JobError.DtdNotSupportXml;
        public const string InvalidSeqNumber = JobError.InvalidSeqNumber;
    }
}
