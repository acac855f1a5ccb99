using System.Collections;
using System.Data;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Summary description for IGrantedSubmission.
    /// </summary>
    public interface IGrantedSubmission : IGrantedObject
    {   
        /// <summary>
        /// The submission whose privileges this entry holds.
        /// </summary>
        ISubmission Submission { get; set; }

        // Submission
        CollectionBase GetGrantedSubmissions(IEctdApplication app, ISecurityObject user, bool combined);
        /// <summary>
        /// Combines privileges for one submission object; the other overload takes application and
        /// submission keys.
        /// </summary>
        IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, ISubmission sub, ISecurityObject user);
        DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid, long subid);
        /// <summary>
        /// Reads privileges with no application filter.
        /// </summary>
        DataSet GetAllPrivilgeDataSetWithoutApplication(ISecurityObject secu, bool combined);

        IPrivileges GetCombinedSubmissionPrivilege(IRegionalObject regional, DataSet dsPriv, long appID, long subID, ISecurityObject user);

        CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app);

        /// <summary>
        /// sortOnID orders the result by ID; the shorter overload takes no sort flag.
        /// </summary>
        CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app,bool sortOnID);
        /// <summary>
        /// Creates the granted submission object.
        /// </summary>
        /// <param name="submission">The submission object to associate with <see cref="IGrantedSubmission"/></param>
        /// <param name="priv">The privilege to associate with the <see cref="IGrantedSubmission"/> object.</param>
        IGrantedSubmission CreateGrantedSubmission(ISubmission submission, IPrivileges priv);
        /// <summary>
        /// allSubs supplies the submissions to combine, so the caller passes a collection it
        /// already holds.
        /// </summary>
        CollectionBase GetSubmissionsWithCombinedPrivilge(ISecurityObject user, IEctdApplication app, bool sortOnID, CollectionBase allSubs);
        /// <summary>
        /// Takes an IUser, where the other members take an ISecurityObject.
        /// </summary>
        bool HasPrivilege(IUser user, long appid, long subid, AccessPrivileges privCode);

    }
}
