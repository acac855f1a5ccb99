namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>The kind of access a grant query asks for.</summary>
    internal enum AccessType
    {
        Select = 1
    }
}
