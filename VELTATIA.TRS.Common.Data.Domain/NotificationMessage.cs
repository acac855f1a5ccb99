using System;
using System.CodeDom.Compiler;

namespace VELTATIA.TRS.Common.Data.Domain
{
    [GeneratedCodeAttribute("EF.Reverse.POCO.Generator", "2.19.0.0")]
    public class NotificationMessage
    {
        public long NotificationMessageKey { get; set; }
        public string UserName { get; set; }
        public string Message { get; set; }
        public int Status { get; set; }
        public int Deleted { get; set; }
        public int MessageType { get; set; }
        public DateTime CreateDate { get; set; }
        public string MessageText { get; set; }
        public int IsRead { get; set; }
    }
}
