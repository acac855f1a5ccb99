namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic
{
	#region

	using System;
	using System.Collections;

	using VELTATIA.TRS.Common.Utility.Helper;
	using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

	#endregion

	/// <summary>
	/// Item of a flat LogicalItemCollection; unlike LogicalTreeNode it has no children, and its
	/// siblings are the items of the collection it belongs to.
	/// </summary>
	public class LogicalItem : ILogicalItem
	{
		#region Fields

		private object _value;
		private string _name;
		private object _tag;
		private CollectionBase _parentCollection;

		#endregion

		#region ILogicalItem members

		public object Tag
		{
			set => this._tag = value;
			get => this._tag;
		}

		public object Value
		{
			set => this._value = value;
			get => this._value;
		}

		public string Name
		{
			set => this._name = value;
			get => this._name;
		}

		public CollectionBase BelongsTo => _parentCollection;

		public CollectionBase Siblings => this.BelongsTo;

		public ILogicalItem PreviousSibling
		{
			get
			{
				LogicalItemCollection col = this.Siblings as LogicalItemCollection;

				return col == null ? null : col.GetPrevious(this);
			}
		}

		public ILogicalItem NextSibling
		{
			get
			{
				LogicalItemCollection col = this.Siblings as LogicalItemCollection;

				return col == null ? null : col.GetNext(this);
			}
		}

		public override string ToString()
		{
			// The name when there is one, else the value.
			return !StringHelper.IsNullOrEmpty(Name, false) ? this._name : this._value?.ToString();
		}

		public void SetParentCollection(CollectionBase parentCollection)
		{
			// Any collection that is not a LogicalItemCollection is stored as null, which makes
			// the siblings null.
			_parentCollection = parentCollection as LogicalItemCollection;
		}

		#endregion

		#region ICloneable Members

		public object Clone()
		{
			// Name, value and tag are the same references as in the original. The copy belongs to
			// no collection, so it has no siblings.
			return new LogicalItem { _name = _name, _value = _value, _tag = _tag };
		}

		public ILogicalItem CloneToCollection(CollectionBase col)
		{
			ILogicalItem newItem = Clone() as LogicalItem;
			// The copy is added only to a LogicalItemCollection; for any other collection it is
			// returned unattached.
			(col as LogicalItemCollection)?.Add(newItem);
			return newItem;
		}

		#endregion
	}
}
