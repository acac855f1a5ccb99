/*
 * Contract for a disposable viewer database session. It creates connection and command objects,
 * runs queries, non-queries and scalar reads from either a built command or SQL text with a
 * parameter list, and commits or rolls back its transaction.
 */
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

        int ExecuteNonQuery(string commandText, List<DbParameter> parameters = null);

        /// <summary>The first column of the first row as a number (0 when there is none).</summary>
        int ExecuteScalar(IVwrDbCommand command);

        int ExecuteScalar(string commandText, List<DbParameter> parameters = null);
    }
}
