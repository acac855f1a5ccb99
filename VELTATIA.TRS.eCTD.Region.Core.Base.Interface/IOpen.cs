/*
 * Declares two submission overloads and one node group method, each taking the application data
 * set and one of its rows.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.eCTD.Region.Core.Base.Interface
{
    /// <summary>
    /// Opens a regional submission and its node groups from the application's data set.
    /// </summary>
    public interface IOpen
    {
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, bool openedFromPrimaryApplication = false);
        /// <summary>
        /// Adds a dictionary of submission collections keyed by long to the overload above.
        /// </summary>
        ISubmission OpenSubmission(DataSet dsApplication, DataRow drSubmissions, IEctdApplication app, IDictionary<long, CollectionBase> subsByAppIDDic, bool openedFromPrimaryApplication = false);
        /// <summary>
        /// Unlike both submission overloads, openedFromPrimaryApplication has no default here.
        /// </summary>
        INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, DataSet dsApplication, DataRow drNodeGroup, bool openedFromPrimaryApplication);
    }
}
