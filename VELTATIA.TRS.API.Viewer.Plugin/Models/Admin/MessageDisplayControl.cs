namespace VELTATIA.TRS.API.Viewer.Plugin.Models.Admin
{
    /// <summary>
    /// Whether a viewer message is displayed; the message text and note come from the resources.
    /// </summary>
    public class MessageDisplayControl
    {
        public string MessageKey { get; set; }
        public string MessageContent { get; set; }
        public MessageDisplayControlSelect Selection { get; set; }
        public string Note { get; set; }
    }
}
