using System;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// EventArgs holder when dealing with leaf status events
	/// </summary>
	public class LeafStatusChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Set only in the constructor; the payload cannot change after the event is raised.
		/// </summary>
		private LeafStatus _status;

		/// <summary>
		/// the leaf status
		/// </summary>
		public LeafStatus LeafStatus
		{
			get { return _status;}
		}

		/// <summary>
		/// constructor
		/// </summary>
		/// <param name="status"></param>
		public LeafStatusChangedEventArgs(LeafStatus status)
		{
			_status = status;
		}
	}
}
