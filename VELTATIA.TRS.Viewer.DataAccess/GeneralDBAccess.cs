using System;
using VELTATIA.TRS.Viewer.DataAccess.Interface;

namespace VELTATIA.TRS.Viewer.DataAccess
{
    /// <summary>
    /// Base of the viewer's data access classes: one database session (_dbAccess), with or without
    /// a transaction. With one, HandleTransaction commits and Rollback undoes the work so far.
    /// </summary>
    public abstract class GeneralDBAccess : Interface.IDbTransaction, IDisposable
    {
        protected IVwrDbAccess _dbAccess;

        protected GeneralDBAccess()
            : this(false)
        {
        }

        protected GeneralDBAccess(bool usingTransaction)
        {
            _dbAccess = new AccessDal(usingTransaction);
        }

        public void HandleTransaction()
        {
            _dbAccess.HandleTransaction();
        }

        public void Rollback()
        {
            _dbAccess.Rollback();
        }

        public void Dispose()
        {
            _dbAccess?.Dispose();
        }
    }
}
