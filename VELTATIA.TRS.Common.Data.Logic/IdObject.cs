/*
 * Base type that carries a 64-bit ID starting at 0. The copy constructor copies only the ID, and
 * Dispose does nothing so that subclasses can override it.
 */
using System;
using System.ComponentModel;

using VELTATIA.TRS.Common.Data.Interface;


namespace VELTATIA.TRS.Common.Data.Logic
{
	[Serializable()]
	public class IdObject : IIdObject, IDisposable
	{
		#region "Member Variables"

		private long _id = 0;

		#endregion

		protected IdObject()
		{
		}

		protected IdObject(IdObject id)
		{
			this.ID = id.ID;
		}

		[Browsable(false)]
		public virtual long ID 
		{
			get{return _id;}
			set{_id = value;}
		}

		public virtual void Dispose()
		{}
	}
}
