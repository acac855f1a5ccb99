/*
 * Holds sequence numbers without duplicates, where duplicates are judged by SequenceNumber.Equals
 * instead of by reference. ToString joins the stored numbers with commas, for example "0001,0002".
 */
using System.Collections;

using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Utility.Helper;

namespace VELTATIA.TRS.Common.Data.Logic
{
	public class SequenceNumberCollection : CollectionBase
	{
		#region Member Variables

		private ISequenceNumber _sequenceLogic = null;

		#endregion


		#region Constructors

		public SequenceNumberCollection() : base()
		{}

		#endregion


		#region Public Methods

		public virtual void Add(string number)
		{
			// Skips text that StringHelper.IsNullOrEmpty reports as empty; anything else is
			// wrapped in a new SequenceNumber.
			if (StringHelper.IsNullOrEmpty(number, true)) return;
			Add(new SequenceNumber(number));
		}

		public virtual void Add(ISequenceNumber sequenceNumber)
		{
			// Because Equals counts only valid numbers or the same reference as equal, adding
			// "0005" twice keeps one entry, while adding "12" twice keeps both.
			if(!Contains(sequenceNumber)) List.Add(sequenceNumber);
		}

		public virtual void AddRange(SequenceNumberCollection sequenceNumbers)
		{
			// Each element goes through Add, so duplicates are filtered here as well.
			foreach (ISequenceNumber sequenceNumber in sequenceNumbers) Add(sequenceNumber);
		}

		public virtual void AddRange(string[] numbers)
		{
			foreach(string number in numbers) Add(number);
		}

		public virtual bool Contains(ISequenceNumber sequenceNumber)
		{
			foreach(ISequenceNumber item in List)
			{
				if (SequenceLogic.Equals(sequenceNumber, item)) return true;
			}

			return false;
		}

		#endregion


		#region Private Accessors

		private ISequenceNumber SequenceLogic
		{
			get
			{
				// Created on first use; the default instance serves only to supply the
				// two-argument Equals method, and its own value plays no part.
				if (_sequenceLogic == null)
				{
					_sequenceLogic = new SequenceNumber();
				}

				return _sequenceLogic;
			}
		}

		#endregion


		public override string ToString()
		{
			ArrayList values = new ArrayList();

			foreach(ISequenceNumber sequenceNumber in List)
			{
				values.Add(sequenceNumber.ToString());
			}

			return string.Join(",", (string[]) values.ToArray(typeof(string)));
		}
	}
}
