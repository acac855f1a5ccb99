/*
 * A database command built with ordered input parameters, with one output value read back after it
 * runs.
 */
using System.Data;

namespace VELTATIA.TRS.Viewer.DataAccess.Interface
{
    public interface IVwrDbCommand
    {
        CommandType CommandType { get; set; }

        void AddParameter(string name, object value);

        void AddOutParameter(string name, object value);

        object GetOuputParamValue();
    }
}
