using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models
{
    /// <summary>
    /// A comment as the comment management lists it: which leaf it is on and the status and type
    /// it uses.
    /// </summary>
    public class CommentModel
    {
        public long ID { get; set; }
        public long LeafNodeKey { get; set; }
        public long ParentKey { get; set; }
        public string Subject { get; set; }
        public long Status { get; set; }
        public long Type { get; set; }

        public CommentModel()
        {
        }

        public CommentModel(IComment comment)
        {
            ID = comment.ID;
            LeafNodeKey = comment.LeafNodeKey;
            ParentKey = comment.ParentKey;
            Subject = comment.Subject;
            Status = comment.Status;
            Type = comment.Type;
        }
    }
}
