/*
 * Serializable, read-only record of an application key, a submission key and lists of node and
 * leaf object keys. It also stores the ID of the process that built it.
 */
using System;
using System.Collections;
using System.Diagnostics;

using VELTATIA.TRS.Common.Data.Interface;

namespace VELTATIA.TRS.Common.Region.Core.Base.Logic
{
	[Serializable()]
	public class EctdDataObject 
	{
		#region Data Members
		
		private long _applicationKey;

		private long _submissionKey;

		/// <summary>
		/// These lists are held by reference, so later changes by the caller show up here.
		/// </summary>
		private ArrayList _nodeKeys;

		private ArrayList _leafObjectKeys;
		
		private int _processID;

		#endregion

		#region Properties

		public long ApplicationKey
		{
			get 
			{
				return _applicationKey;
			}
		}

		public long SubmissionKey
		{
			get 
			{
				return _submissionKey;
			}
		}
		
		public ArrayList NodeKeys
		{
			get
			{
				return _nodeKeys;
			}
		}

		public ArrayList LeafObjectKeys
		{
			get
			{
				return _leafObjectKeys;
			}
		}

		/// <summary>
		/// True when the object is read in a process other than the one that created it, for
		/// example after it was serialized and read back elsewhere.
		/// </summary>
		public bool CrossProcess
		{
			get
			{
				return (_processID != Process.GetCurrentProcess().Id);
			}
		}

		#endregion

		#region Construction / Finalization

		public EctdDataObject(long applicationKey, long submissionKey, ArrayList leafObjectKeys, ArrayList nodeKeys)
		{
			_applicationKey = applicationKey;
			_submissionKey = submissionKey;
			_leafObjectKeys = leafObjectKeys;
			_nodeKeys = nodeKeys;
			// Taken at construction, so CrossProcess compares against the creating process.
			_processID = Process.GetCurrentProcess().Id;
		}

		#endregion		

	}
}
