/*
 * Declares two field-only data classes, one for a mail attachment entry and one for a mail
 * envelope, with no behavior of their own.
 */
using System;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public class MailAttach
    {
        public int position;
        public string path;
        public string name;
    }

    public class MailEnvelop
    {
        public string id;
        public DateTime date;
        public string from;
        public string subject;
        public Boolean unread;
        public int atts;
    }
}
