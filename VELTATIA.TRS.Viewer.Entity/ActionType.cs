namespace VELTATIA.TRS.Viewer.Entity
{
    /// <summary>
    /// 3 is unused; these values may be kept in audit records, so existing numbers must not be
    /// reassigned.
    /// </summary>
    public enum ActionType
    {
        Login = 0,
        Logout = 1,
        Open = 2,
        Add = 4,
        Modify = 5,
        Delete = 6,
        Enable = 7,
        Disable = 8,
        Freeze = 9,
        Unfreeze = 10,
        Download = 11,
        Export = 12,
        Email = 13,
        Scan = 14,
        Favorite = 15,
        SubmitToESGNextGen = 16,
        ToggleFavorite = 17,
        Create = 18,
        Update = 19,
        View = 20,
        IntegrationWorkflow = 21,
        ViewerEvent = 22,
        ManualDiscoverDossier = 23,
        FLAG = 24,
        DownloadDocument = 25,
        /// <summary>
        /// An action a user starts that no other member names (its description tells which).
        /// </summary>
        USER = 26,
        /// <summary>
        /// The past-tense names the subtype configuration's audit entries use, the same actions.
        /// </summary>
        Deleted = Delete,
        Modified = Modify,
        Added = Add,
        Enabled = Enable,
        Disabled = Disable,
        /// <summary>
        /// Sending dossier links by mail.
        /// </summary>
        SendEmailDossier = Email
    }
}
