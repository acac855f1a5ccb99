using System;
using System.Data;

namespace VELTATIA.TRS.WCF.DB.Interface
{
    /// <summary>
    /// The command a DB access delegate receives: parameters are added with OleDb types and are
    /// mapped to the connected provider's own types.
    /// </summary>
    public interface ITrsDbCommand : IDisposable
    {
        string CommandText { get; set; }
        ITrsDbParameterCollection Parameters { get; }
        int ExecuteNonQuery();
        IDataReader ExecuteReader();
        object ExecuteScalar();
    }
}
