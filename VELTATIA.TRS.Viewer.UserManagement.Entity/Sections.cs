namespace VELTATIA.TRS.Viewer.UserManagement.Entity
{
    /// <summary>
    /// The viewer sections whose privileges are kept as viewer administration privileges under
    /// their own module key.
    /// </summary>
    public enum Sections : long
    {
        VLM
    }
}
