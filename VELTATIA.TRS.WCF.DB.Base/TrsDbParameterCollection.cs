/*
 * Builds the parameter list that a TrsDbCommand sends, choosing the parameter class from the
 * command it was given so that callers need not know the provider. Prepare reads Items in order,
 * and that order decides which ? marker or function argument each value fills.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using Npgsql;
using VELTATIA.TRS.WCF.DB.Interface;

namespace VELTATIA.TRS.WCF.DB.Base
{
    /// <summary>
    /// Parameters in the order they were added. On PostgreSQL each becomes an NpgsqlParameter of
    /// the mapped type; elsewhere an OleDbParameter as given.
    /// </summary>
    public class TrsDbParameterCollection : ITrsDbParameterCollection
    {
        private readonly DbCommand _command;

        public TrsDbParameterCollection(DbCommand command)
        {
            _command = command;
        }

        /// <summary>
        /// Shared with TrsDbCommand, which renames these same objects during Prepare.
        /// </summary>
        public List<DbParameter> Items { get; } = new List<DbParameter>();

        public IDbDataParameter Add(string parameterName, OleDbType type)
        {
            return Add(parameterName, type, 0, null);
        }

        public IDbDataParameter Add(string parameterName, OleDbType type, int size)
        {
            return Add(parameterName, type, size, null);
        }

        public IDbDataParameter Add(string parameterName, OleDbType type, int size, string sourceColumn)
        {
            DbParameter parameter;
            if (_command is NpgsqlCommand)
            {
                // Only the type is mapped; a size of zero or less is stored as 0.
                parameter = new NpgsqlParameter
                {
                    ParameterName = parameterName,
                    NpgsqlDbType = PgTypeMap.ToNpgsqlDbType(type),
                    SourceColumn = sourceColumn,
                    Size = size > 0 ? size : 0
                };
            }
            else
            {
                parameter = new OleDbParameter(parameterName, type, size, sourceColumn);
            }

            Items.Add(parameter);
            return parameter;
        }

        /// <summary>
        /// Takes a ready parameter; one made for another provider is copied into a native one.
        /// </summary>
        public int Add(object value)
        {
            DbParameter parameter = value as DbParameter;
            // A null value, or one that does not implement IDataParameter, fails on the cast or on
            // the first read below. Only the name, DbType, direction, source column and value are
            // copied, so the size and the provider type are dropped.
            if (parameter == null || parameter.GetType() != _command.CreateParameter().GetType())
            {
                IDataParameter given = (IDataParameter)value;
                parameter = _command.CreateParameter();
                parameter.ParameterName = given.ParameterName;
                parameter.DbType = given.DbType;
                parameter.Direction = given.Direction;
                parameter.SourceColumn = given.SourceColumn;
                parameter.Value = given.Value;
            }

            Items.Add(parameter);
            // Returns the new parameter's index in Items.
            return Items.Count - 1;
        }
    }
}
