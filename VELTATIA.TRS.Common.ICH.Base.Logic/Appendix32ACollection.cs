/*
 * Keeps an ordered list of appendix 3.2.A entries with no two alike, where alike means equal
 * product, substance, dosage form, dosage strength and manufacturer, plus the same Parent object
 * when the collection is parent-related. Add appends a new entry, or for a duplicate keeps the
 * earlier one unless only the newcomer carries a folder name.
 */
using VELTATIA.TRS.Common.ICH.Base.Interface;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VELTATIA.TRS.Common.ICH.Base.Logic
{
	public class Appendix32ACollection
	{
		public Appendix32ACollection()
			: this(false)
		{
		}

		/// <summary>
		/// A duplicate is dropped silently when the stored entry already has a folder name or the
		/// newcomer has none.
		/// </summary>
		public virtual void Add(IAppendix32A appendix32a)
		{
			IAppendix32A one = Select(appendix32a);
			if (one != null)
			{
				if (Utility.Helper.StringHelper.IsNullOrEmpty(one.FolderName, true) && !Utility.Helper.StringHelper.IsNullOrEmpty(appendix32a.FolderName, true))
				{
					// Replacing at the old index keeps the order that ToArray returns.
					int index = _list.IndexOf(one);
					_list.Remove(one);
					_list.Insert(index, appendix32a);
				}
			}
			else
			{
				_list.Add(appendix32a);
			}
		}

		public virtual IAppendix32A[] ToArray()
		{
			return _list.ToArray();
		}

		public virtual IAppendix32A Select(IAppendix32A appendix32a)
		{
			foreach (IAppendix32A one in _list)
			{
				if (!Utility.Helper.StringHelper.Equals(one.Product, appendix32a.Product, true, false, false))
				{
					continue;
				}
				if (!Utility.Helper.StringHelper.Equals(one.Substance, appendix32a.Substance, true, false, false))
				{
					continue;
				}
				if (!Utility.Helper.StringHelper.Equals(one.DosageForm, appendix32a.DosageForm, true, false, false))
				{
					continue;
				}
				if (!Utility.Helper.StringHelper.Equals(one.DosageStrength, appendix32a.DosageStrength, true, false, false))
				{
					continue;
				}
				if (!Utility.Helper.StringHelper.Equals(one.Manufacturer, appendix32a.Manufacturer, true, false, false))
				{
					continue;
				}
				// Parent is compared by reference, so two equal but separate parent objects count
				// as different.
				if (_parentRelated)
				{
					if (!object.ReferenceEquals(one.Parent, appendix32a.Parent))
					{
						continue;
					}
				}

				return one;
			}
			return null;
		}

		public Appendix32ACollection(bool parentRelated)
		{
			_parentRelated = parentRelated;
		}

		private readonly System.Collections.Generic.List<IAppendix32A> _list = new System.Collections.Generic.List<IAppendix32A>();

		private bool _parentRelated = false;
	}
}
