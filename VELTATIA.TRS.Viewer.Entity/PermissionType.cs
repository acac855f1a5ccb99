namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>The kinds of grant that are revoked together when the object they are on goes away.</summary>
    public enum PermissionType
    {
        eCTDDossierSubmission = ObjectType.Submission
    }
}
