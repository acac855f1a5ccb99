/*
 * Extends the EctdComment repository with DataSet queries by leaf node, parent, user, application,
 * submission and template node. It also adds a DataTable tracking report and an undelete that
 * reports an int.
 */
using System;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Repository.Interface
{
    public interface IDBCommentRepository : IDBAccess, IDisposable, IRepository<EctdComment>
    {
        DataSet GetCommentsByLeafNodeKey(long leafnodeKey);
        DataSet GetCommentsByParent(long parentKey);
        /// <summary>
        /// The three-flag variant omits isDeleted, which GetComments below takes as a fourth flag.
        /// isUser and isCombined keep the same order in every overload.
        /// </summary>
        DataSet GetCommentsWith3Params(long userKey, bool isUser, bool isCombined);
        DataSet GetComments(long userKey, bool isUser, bool isCombined, bool isDeleted);
        DataSet GetCommentsForApplication(long userKey, bool isUser, bool isCombined, long applicationKey);
        DataSet GetCommentsForSubmission(long userKey, bool isUser, bool isCombined, long submissionKey);
        DataSet GetAllCommentsbyApplication(long applicationId);
        DataSet GetAllCommentsIncludePrimarybyApplication(long applicationId);
        DataSet GetCommentsbyParentTemplate(long applicationId, string parentTemplateNodeId);
        DataSet GetCommentsbyTemplate(long applicationId, string templateNodeId);
        DataTable GetCommentsTrackingReport(string application, string sequence, long commentTypeKey, long commentStatusKey, string userName);
        int UnDeleteComment(long commentKey);
    }
}
