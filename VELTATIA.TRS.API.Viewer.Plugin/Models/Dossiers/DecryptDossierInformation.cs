namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Dossiers
{
    /// <summary>
    /// Model to get the encrypted Dossier Key from the caller
    /// </summary>
    public class DecryptDossierInformation
    {
        /// <summary>
        /// Encrypted dossier key to decrypt and get the information
        /// </summary>
        public string EncryptedKey { get; set; }
    }
}
