using System;
using System.Collections.Generic;
using System.Data;

namespace VELTATIA.TRS.Viewer.DataAccess.Interface
{
    public interface IVwrDbAccess : IDbTransaction, IDisposable
    {
        IVwrDbConnection GetConnectionInstance();

        IVwrDbConnection GetConnectionInstance(string connectionString);

        IVwrDbCommand GetCommandInstance(string commandText);

        DataTable ExecuteQuery(IVwrDbCommand command);

        DataTable ExecuteQuery(string commandText, List<DbParameter> parameters = null);

        int ExecuteNonQuery(IVwrDbCommand command);

        int ExecuteNonQuery(string commandText, List<DbParameter> parameters);

        object ExecuteScalar(IVwrDbCommand command);

        object ExecuteScalar(string commandText, List<DbParameter> parameters);
    }
}
