/*
 * Declares how a region creates an application or a submission from the create infos; the last
 * method also takes publication info.
 */
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.WCF.DB.Repository.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Interface
{
    public interface ICreation
    {
        IDBNodeGroupRepository DBNodeGroupRepository { get; }
        IApplication CreateApplication(ICreateApplicationInfo createApplicationInfo);
        ISubmission CreateSubmission(ICreateSubmissionInfo createSubmissionInfo);
        /// <summary>
        /// publicationInfo is an untyped ArrayList, so the types of its elements are not checked
        /// when the code compiles.
        /// </summary>
        ISubmission CreateSubmissionFromPublication(ICreateSubmissionInfo createSubmissionInfo, ArrayList publicationInfo);
    }
}
