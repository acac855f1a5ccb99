/*
 * A connection that reports its provider name and can be test-opened.
 */
namespace VELTATIA.TRS.Viewer.DataAccess.Interface
{
    public interface IVwrDbConnection
    {
        /// <summary>"Postgre", "ORACLE" or "SQLSERVER".</summary>
        string Provider { get; }

        void OpenConnection();
    }
}
