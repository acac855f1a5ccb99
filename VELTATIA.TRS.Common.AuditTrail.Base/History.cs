/*
 * Holds one audit-trail record as a plain data object implementing IHistory: a code, a subject id
 * and type, extra info, a change reason, a log date, a user name and create and modify times. The
 * constructors fill more or fewer of the first five fields and leave the rest at their defaults.
 * Every property is a plain get and set over its backing field with no checks.
 */
using System;

namespace VELTATIA.TRS.Common.AuditTrail.Base
{
    /// <summary>
    /// ç¨æ¼ä¿å­ä¸åä¹é» logè¨éé¸é ï¼ code, subjectId, subjectType, additionalInfo
    /// </summary>
    public class History : VELTATIA.TRS.Common.AuditTrail.Interface.IHistory
    {
        /// <summary>
        /// The string fields start as empty strings, so a record built by a constructor that skips
        /// them returns "" rather than null. A null passed in explicitly still replaces the empty
        /// string.
        /// </summary>
        private string code = "";		
        private long subjectID;
        private int subjectType;
        private string additionalInfo = "";
        private string changeReason = "";
        /// <summary>
        /// No constructor sets the date fields, so they read as DateTime.MinValue until a setter
        /// assigns them.
        /// </summary>
        private DateTime logDate;
        private string userName = "";
        private DateTime createDate;
        private DateTime modifyDate;		

        /// <summary>
        /// Leaves every field at its initializer or default, so callers fill the record through the
        /// setters.
        /// </summary>
        public History()
        {

        }

        /// <summary>
        /// Sets only the code, subject id and subject type; the additional info and change reason
        /// stay empty.
        /// </summary>
        public History(string code, long subjectId, int subjectType)
        {
            this.code = code;
            this.subjectID = subjectId;
            this.subjectType = subjectType;
        }

        public History(string code, long subjectId, int subjectType, string info)
        {
            this.code = code;
            this.subjectID = subjectId;
            this.subjectType = subjectType;
            this.additionalInfo = info;
        }
		
        /// <summary>
        /// The fullest constructor; it repeats the assignments of the shorter ones instead of
        /// chaining to them.
        /// </summary>
        public History(string code, long subjectId, int subjectType, string info, string changeReason)
        {
            this.code = code;
            this.subjectID = subjectId;
            this.subjectType = subjectType;
            this.additionalInfo = info;
            this.changeReason = changeReason;
        }

        /// <summary>
        /// Audit Trailä»£ç¢¼
        /// </summary>
        public string Code { get { return this.code; } set { this.code = value; } }

        /// <summary>
        /// Audit Trailçå°è±¡ID
        /// </summary>
        public long SubjectId { get { return this.subjectID; } set { this.subjectID = value; } }

        /// <summary>
        /// Audit Trailçå°è±¡é¡å
        /// </summary>
        public int SubjectType { get { return this.subjectType; } set { this.subjectType = value; } }

        /// <summary>
        /// Audit Trailçé¡å¤è³è¨
        /// </summary>
        public string AdditionalInfo { get { return this.additionalInfo; } set { this.additionalInfo = value; } }

        /// <summary>
        /// Audit Trailçåå 
        /// </summary>
        public string ChangeReason { get { return this.changeReason; } set { this.changeReason = value; } }

        /// <summary>
        /// Audit Trailç logæ¥æ
        /// </summary>
        public DateTime LogDate { get { return this.logDate; } set { this.logDate = value; } }

        /// <summary>
        /// Audit Trailçæä½èç¨å¶å
        /// </summary>
        public string UserName { get { return this.userName; } set { this.userName = value; } }

        /// <summary>
        /// Audit Trailçå»ºç«æé
        /// </summary>
        public DateTime CreateDate { get { return this.createDate; } set { this.createDate = value; } }

        /// <summary>
        /// Audit Trailçä¿®æ¹æé
        /// </summary>
        public DateTime ModifyDate { get { return this.modifyDate; } set { this.modifyDate = value; } }
    }
}
