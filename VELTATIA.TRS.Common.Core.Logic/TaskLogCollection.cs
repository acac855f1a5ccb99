using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// TaskLogCollection contains the task log lines of a job, in the order read.
	/// </summary>
	public class TaskLogCollection : CollectionBase
	{
		public ITaskLog this[int index]
		{
			get { return (ITaskLog)List[index]; }
		}

		public int Add(ITaskLog value)
		{
			return List.Add(value);
		}
	}
}
