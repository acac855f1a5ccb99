/*
 * Declares overloads that add OLE DB typed parameters; each overload adds one more of size and
 * source column. Add(object) returns an int, just as the standard collection returns the new
 * index.
 */
using System.Data;
using System.Data.OleDb;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    public interface ITrsDbParameterCollection
    {
        IDbDataParameter Add(string parameterName, OleDbType type);
        IDbDataParameter Add(string parameterName, OleDbType type, int size);
        IDbDataParameter Add(string parameterName, OleDbType type, int size, string sourceColumn);
        int Add(object value);
    }
}
