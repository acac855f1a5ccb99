using System;
using System.Collections;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Interface
{
	/// <summary>
	/// Summary description for ILogicalItem.
	/// </summary>
	public interface ILogicalItem : ICloneable
	{
        /// <summary>
        /// Gets the actual Collection to which this node belongs
        /// </summary>
        System.Collections.CollectionBase BelongsTo { get; } 

		/// <summary>
		/// Item in a flat logical list; sibling links are worked out from the collection the item
		/// belongs to.
		/// </summary>
		string Name
		{
			get;
			set;
		}

		object Tag
		{
			get;
			set;
		}

		object Value
		{
			get;
			set;
		}
		
		ILogicalItem NextSibling { get;}
	  		
		ILogicalItem PreviousSibling { get;}

		string ToString();

        CollectionBase Siblings { get; }

        /// <summary>
        /// Copies the item into another collection, so it gets new siblings there.
        /// </summary>
        ILogicalItem CloneToCollection(CollectionBase col);
        /// <summary>
        /// Must be called when the item is moved, or BelongsTo, Siblings and the sibling links keep
        /// pointing at the old collection.
        /// </summary>
        void SetParentCollection(CollectionBase parentCollection);
	}
}
