namespace VELTATIA.TRS.API.Admin.Plugin.Models
{
    /// <summary>
    /// A custom status (a comment type, comment status or submission status): its key and name,
    /// its type, whether it is a system status, what the client did with it (Action) and what the
    /// user may do with it (AllowAction, an AllowActionStatusManagementType value).
    /// OldStatusName is the name the status had when it was read, so a rename can be told apart.
    /// </summary>
    public class StatusManagementModel
    {
        /// <summary>
        /// What the user may do with a status, numbered as AllowActionStatusManagementType:
        /// anything, nothing (a system status), or everything but delete it (a status in use).
        /// </summary>
        public enum StatusManagementActions
        {
            General = 0,
            Disabled = 1,
            Deletion = 2
        }

        public long Id { get; set; }
        public string StatusName { get; set; }
        public string OldStatusName { get; set; }
        public string StatusType { get; set; }
        public int IsSystem { get; set; }
        public ActionStatusManagement Action { get; set; }
        public int AllowAction { get; set; }

        public StatusManagementModel()
        {
        }

        public StatusManagementModel(string statusName, long id, string oldStatusName, int allowAction)
        {
            StatusName = statusName;
            Id = id;
            OldStatusName = oldStatusName;
            AllowAction = allowAction;
        }
    }
}
