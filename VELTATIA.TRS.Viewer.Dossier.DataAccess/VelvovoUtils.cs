namespace VELTATIA.TRS.Viewer.Dossier.DataAccess
{
    /// <summary>The viewer's product in the platform's product table (the key the viewer's grants carry).</summary>
    internal static class VelvovoUtils
    {
        public const long ProductKey = 6;
    }
}
