using System;
using System.Collections.Generic;
using VELTATIA.TRS.Viewer.Plugin;
using VELTATIA.TRS.Viewer.UserManagement.Entity;

namespace VELTATIA.TRS.Viewer
{
    /// <summary>
    /// Base of the viewer business classes: holds the user the work is done for and runs short
    /// pieces of work on a data access object opened without a transaction.
    /// </summary>
    public abstract class BaseBusiness
    {
        protected BaseBusiness(TrsVwrUser user)
        {
            CurrentUser = user;
        }

        protected TrsVwrUser CurrentUser { get; set; }

        protected void ExecuteActionWithoutDbTransaction<TDbAccess>(Action<TDbAccess> action)
        {
            ExecuteActionWithoutDbTransaction<TDbAccess, bool>(e => { action(e); return true; });
        }

        protected TResult ExecuteActionWithoutDbTransaction<TDbAccess, TResult>(Func<TDbAccess, TResult> func)
        {
            var dbAccess = DIContainerAccess.Instance.Resolve<TDbAccess>(new List<object> { false });
            try
            {
                return func(dbAccess);
            }
            finally
            {
                (dbAccess as IDisposable)?.Dispose();
            }
        }
    }
}
