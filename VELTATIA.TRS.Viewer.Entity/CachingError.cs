namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>The submission validation results (Submission.ErrorCode) that stop the caching of a sequence.</summary>
    public enum CachingError
    {
        BusinessLogicErrors = Job.ValidateSubmissionEnum.UNKNOW_ERROR,
        DossierNameContainsSpecialChars = Job.ValidateSubmissionEnum.DossierNameContainsSpecialChars
    }
}
