using System;
using System.Collections;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Logging.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Job.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// A task log entry tied to a job queue item and stored as an VelvovoProcesslog row.
	/// </summary>
	public interface ITaskLog : IJobLogEntry, IIdObject, IWCFObject<VelvovoProcesslog>
	{
		/// <summary>
		/// The job this entry was written for.
		/// </summary>
		IJob JobQueue { get; }
		
		//	        Derived Properties
		ErrorType Type { get; set; }

		/// <summary>
		/// Writes a task log entry to the appropriate queue items and task log log.
		/// </summary>
		/// <param name="logType">Information/Warning/Error</param>
		/// <param name="text">Text of the entry</param>
		/// <param name="remark">remark</param>
		/// <returns></returns>
		void WriteTaskLog(ErrorType logType, string text, string remark);

		/// <summary>
		/// The entry text as written; WriteTaskLogUsingResource builds it from a resource key and a
		/// parameter.
		/// </summary>
		string Text { get; }

		/// <summary>
		/// Retrieves all task logs for the given queue item from database.
		/// </summary>
		/// <param name="jobQueue"></param>
		/// <returns></returns>
		CollectionBase GetTaskLogs(IJob jobQueue);

		/// <summary>
		/// Writes a task log entry to the appropriate queue items and task log log.
		/// </summary>
		/// <param name="logType">Information/Warning/Error</param>
		/// <param name="resourceKey">Free text entry that can be entered by the user (resource key)</param>
		/// <param name="param">Free text entry that can be entered by the user</param>        
		/// <param name="remark">remark</param>
		void WriteTaskLogUsingResource(ErrorType logType, string resourceKey, string param, string remark);

		/// <summary>
		/// Handles exceptions by flushing information to log;
		/// This information must be formated correctly before presentation.
		/// The DataManagerException:s hold a formatted message needed by the MessageCatalog,
		/// and this method need to know that.
		/// </summary>
		/// <param name="functionName">The name of the function that were executing when the exception occured</param>
		/// <param name="exception"></param>
		string HandleMessageException(string functionName, Exception exception);
	}
}
