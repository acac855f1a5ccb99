/*
 * Declares, without implementing, how a submission and its node groups are rebuilt from rows of an
 * application DataSet; subclasses supply both factories and Dispose.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Region.Core.Base.Interface;
using System;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
    public abstract partial class Open : IOpen, IDisposable
    {
        public abstract ISubmission OpenSubmission(System.Data.DataSet dsApplication, System.Data.DataRow drSubmissions, IEctdApplication app, bool openedFromPrimaryApplication = false);
        /// <summary>
        /// Unlike OpenSubmission, openedFromPrimaryApplication has no default value here.
        /// </summary>
        public abstract INodeGroup OpenNodeGroup(INodeGroup parentNodeGroup, ISubmission sub, System.Data.DataSet dsApplication, System.Data.DataRow drNodeGroup, bool openedFromPrimaryApplication);
        public abstract void Dispose();
    }
}
