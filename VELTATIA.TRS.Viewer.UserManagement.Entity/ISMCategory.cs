namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>The module (product) whose ISM administration privileges a check reads.</summary>
    public enum ISMCategory : long
    {
        ISMAdminsitration
    }
}
