namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Interface for the publisher thread to update the progress monitor.
	/// Passed as a parameter to LongOperationDelegate.
	/// </summary>
	public interface IProgressMonitor
	{
		/// <summary>
		/// Starts the long operation on its own thread; IsRunning reports whether it is still
		/// going.
		/// </summary>
		void BeginThread(LongOperationDelegate longoperation);
		/// <summary>
		/// Progress is work out of totalWork; for example 25 of 100 means a quarter done.
		/// </summary>
		void UpdateProgress(string message, int totalWork, int work);
		bool IsRunning { get;}
		/// <summary>
		/// Set to ask the running operation to stop; the operation has to check this flag itself.
		/// </summary>
		bool Canceled { get; set; }
		string TaskName { get; set; }	
	} //end IProgressMonitor
} //end namespace VELTATIA.TRS.Common.Core.Interface
