using System.Collections;
using VELTATIA.TRS.DB.Interface.Tables;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Security.Interface;
using System.Data;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Summary description for IGrantedEctdApplication.
	/// </summary>
	public interface IGrantedEctdApplication : IGrantedObject
    {
        /// <summary>
        /// The granted application; read-only here.
        /// </summary>
        IEctdApplication Application { get; }

        /// <summary>
        /// Redeclared, so object.ToString satisfies it unless overridden.
        /// </summary>
        string ToString();
        bool IsGrantedUserToAnyApplication(ISecurityObject user, bool combined);
        CollectionBase GetGrantedApplications(ISecurityObject user, bool combined);
        /// <summary>
        /// includeDeletedApp adds deleted applications to the granted set.
        /// </summary>
        CollectionBase GetGrantedApplications(ISecurityObject user, bool combined, bool includeDeletedApp);
        CollectionBase GetGrantedApplicationsCloneSelections(ISecurityObject user, bool combined);
        IGrantedEctdApplication GetGrantedApplication(ISecurityObject user, bool combined, string appName);
        /// <summary>
        /// The name is spelled as shown; implementations must match it exactly.
        /// </summary>
        DataSet GetAllPrivilgeDataSet(ISecurityObject secu, bool combined, long appid);
        IGrantedEctdApplication GetGrantedApplication(ISecurityObject user, bool combined, IEctdApplication app);
    }
}
