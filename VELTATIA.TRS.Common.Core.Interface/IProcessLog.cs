using System.Collections.Generic;
using System.Data;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Logging.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface definition for VelvovoProcessLog which
    /// specifies the type of log information that has to be
    /// saved for a given jobid,processtype,nodeid,errormessage
    /// and context
    /// </summary>
    public interface IProcessLog : IIdObject, IJobLogEntry, IWCFObject<VelvovoProcesslog>
    {
        /// <summary>
        /// Process type and error type of this log entry, read only.
        /// </summary>
        AgentProcessType ProcessType { get; }
        ErrorType ErrorType { get; }

        /// <summary>
        /// This function when called will query the database table velvovo_processlog
        /// for retrieving all the log information for the given jobid and IProcessLog orders by errortype and errordate desc 
        /// and returns a IENumerable IProcess Log objects
        /// </summary>
        /// <returns>IEnumerable Of IProcessLog</returns>
        IEnumerable<IProcessLog> GetProcessLogList(long jobId);

        /// <summary>
        /// This function when called will query the database table velvovo_processlog
        /// for retrieving all the log information for the given jobid and error type
        /// and returns a IENumerable IProcess Log objects
        /// </summary>
        /// <returns>IEnumerable Of IProcessLog</returns>
        IEnumerable<IProcessLog> GetProcessLogList(long jobId, int errorType);

        /// <summary>
        /// This function when called will return all the log entries for the given application id
        /// </summary>
        IList<VelvovoProcesslog> GetAllProcessLogByAppID(string appID, string stringSubID);

        /// <summary>
        /// To Update Velvovo_Process log for leaves that had encountered an error during validatin
        /// </summary>
        bool UpdateProcessForImport(long jobID, long appID, long seqID);

        /// <summary>
        /// Log entries for one leaf within an application and submission; the leaf is given by a
        /// string id.
        /// </summary>
        IEnumerable<IProcessLog> GetProcessLogForErrorLeaf(long appID, long subID, string leafID);

        /// <summary>
        /// To Create and populate information in VelvoVo_Processlog from the Datatable with values passed from calling function
        /// </summary>
        IList<VelvovoProcesslog> GetAllProcessLogByAppID(string appID, string stringSubID, DataTable dtProcessList);
    }
}
