namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// What the comment pad shows of one comment: its status and type names, who it is assigned to, the leaf it is on and whether the user may edit or delete it.
    /// </summary>
    public class TrsCommentDetailsModel
    {
        public string Status { get; set; }
        public string Type { get; set; }
        public string AssignedTo { get; set; }
        public string AppName { get; set; }
        public string Seq { get; set; }
        public string LnkLblObjeName { get; set; }
        public string ToolTip { get; set; }
        public bool Deletable { get; set; }
        public bool Editable { get; set; }
        public long UserKey { get; set; }
    }
}
