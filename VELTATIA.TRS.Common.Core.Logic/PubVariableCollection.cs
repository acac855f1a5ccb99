using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;

namespace VELTATIA.TRS.Common.Core.Logic
{
	/// <summary>
	/// PubVariableCollection
	/// Holds a collection of IPubVariables
	/// </summary>
	public class PubVariableCollection : CollectionBase,ICloneable
	{
	
		public PubVariableCollection()
		{
			
			
		}

		#region Public Methods

		/// <summary>
		/// Defines the indexer
		/// </summary>
		public IPubVariable this[int index]
		{
			get { return (IPubVariable)List[index]; }
			set { List[index] = value; }
		}

		/// <summary>
		/// Adds an IPubVariable to the collection
		/// </summary>
		/// <param name="value">An IPubVariable</param>
		/// <returns>int, the new collection's count</returns>
		public int Add(IPubVariable value) 
		{
			return (List.Add(value));
		}

		/// <summary>
		/// Indexes the IPubVariable within the collection
		/// </summary>
		/// <param name="value">An IPubVariable</param>
		/// <returns>The index of the IPubVariable, -1 if not found</returns>
		public int IndexOf(IPubVariable value) 
		{
			return(List.IndexOf(value));
		}

		/// <summary>
		/// Gets the first IPubVariable in the collection
		/// </summary>
		/// <returns>IPubVariable if count is positive, null otherwise</returns>
		public IPubVariable GetFirst()
		{
			// Returns null rather than throwing when the collection is empty.
			if (this.Count > 0)
				return this[0];
			
			return null;
		}

		/// <summary>
		/// Gets the last IPubVariable in the collection
		/// </summary>
		/// <returns>IPubVariable if count is positive, null otherwise</returns>
		public IPubVariable GetLast()
		{
			if (this.Count > 0)
				return this[this.Count - 1];
			
			return null;
		}

		/// <summary>
		/// Inserts the specified IPubVariable in the specified position
		/// </summary>
		/// <param name="index">Index of the IPubVariable</param>
		/// <param name="value">An IPubVariable</param>
		public void Insert(int index, IPubVariable value) 
		{
			List.Insert(index, value);
		}

		/// <summary>
		/// Removes the specified IPubVariable
		/// </summary>
		/// <param name="value"></param>
		public void Remove(IPubVariable value) 
		{
			List.Remove(value);
		}

		/// <summary>
		/// Determines if the IPubVariable exists in the collection
		/// </summary>
		/// <param name="value">An IPubVariable</param>
		/// <returns>True if IPubVariable found, false otherwise</returns>	
		public bool Contains(IPubVariable value)
		{
			return (List.Contains(value));
		}

		/// <summary>
		/// Gets the IPubVariable in the collection that matches the long title
		/// </summary>
		/// <param name="longTitle">The long title of the variable (i.e. Publication Name)</param>
		/// <returns>IPubVariable if a match is found, null otherwise</returns>
		public IPubVariable GetWithLongName(string longTitle)
		{
			// Returns the first match only, compared with case-sensitive ordinal equality.
			foreach(IPubVariable var in this)
			{
				if (var.LongTitle == longTitle)
				{
					return var;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the IPubVariable in the collection that matches the identifier
		/// </summary>
		/// <param name="identifier">The identifier for the variable (i.e. SUB)</param>
		/// <returns>IPubVariable if a match is found, null otherwise</returns>
		public IPubVariable GetWithIdentifier(string identifier)
		{
			foreach(IPubVariable var in this)
			{
				if (var.Identifier == identifier)
				{
					return var;
				}
			}
			return null;
		}

		/// <summary>
		/// Determines if a collection has variables that need to change with page number
		/// </summary>
		/// <returns>True if the collection has variables which indicate page number, false otherwise</returns>
		public bool ContainsPageNumberVariables()
		{
			foreach(IPubVariable pub in this)
			{
				if (pub.IsPageVariable)
					return true;
			}

			return false;
		}
		#endregion

		/// <summary>
		/// Returns the variables sorted by ToString(), ignoring case, using an insertion sort into
		/// a new list. The collection itself is not reordered. For example "b", "A", "a" comes out
		/// as "A", "a", "b".
		/// </summary>
		public object[] ToObjectArray()
		{
			ArrayList newCollection = new ArrayList();
			bool added;
			int j;
			IPubVariable tempPub;

			for (int i = 0; i < this.Count; i++)
			{
				added = false;
				tempPub = this[i];

				for (j = 0; j < newCollection.Count; j++)
				{
					// An item goes in only before a strictly greater entry, so names that compare
					// equal keep their original order.
					if ( string.Compare(newCollection[j].ToString(), tempPub.ToString(), true) > 0 )
					{
						newCollection.Insert(j, tempPub);
						added = true;
						break;
					}
				}

				if (!added)
				{
					newCollection.Add(tempPub);
				}
			}

			return newCollection.ToArray();
		}
        
		/// <summary>
		/// Filters the collection by removing pub variables that have a certain property set
		/// </summary>
		/// <param name="filters">Property names to remove from the collection/returned collection</param>
		/// <returns>A new collection of pub variables that has been filtered</returns>
		public CollectionBase Filter(params string[] filters)
		{
			// The result starts as a shallow copy and has variables removed from it. This
			// collection is never changed. With no filters, the full copy comes back.
			PubVariableCollection returnCollection = this.Clone() as PubVariableCollection;
			
			foreach( string filter in filters )
			{
				string tempFilter = filter;
				bool search = true;
				// A leading "!" flips the test: "X" removes variables whose X is true, and "!X"
				// removes those whose X is false.
				if( filter.StartsWith("!") )
				{
					search = false;
					tempFilter = tempFilter.Remove( 0, 1 );
				}
				foreach( IPubVariable pub in this )
				{
					// Each filter must name a property declared on IPubVariable whose value
					// converts to bool.
					System.Reflection.PropertyInfo property = typeof( IPubVariable ).GetProperty( tempFilter );
					bool testProp = Convert.ToBoolean( property.GetValue( pub, null ) );
					if( testProp == search )
					{
						if( returnCollection.Contains( pub ) )
							returnCollection.Remove( pub );
					}
				}
			}
			return returnCollection;
		}


		/// <summary>
		/// Creates a collection with a subset of variables from the inherited collection based on a number of condition.
		/// Conditions are preceded with the "!" sign or not.
		/// </summary>
		/// <param name="includes">One or more range string description</param>
		/// <returns>A new collection of pub variables that has been filtered</returns>
		public CollectionBase Include( params string[] includes )
		{
			// This builds a union, not an intersection: a variable is added when any condition
			// matches. Order follows the first condition that matched, then collection order.
			PubVariableCollection returnCollection = new PubVariableCollection();
			
			foreach( string include in includes )
			{
				string tempIncludes = include;
				bool search = true;
				if( include.StartsWith("!") )
				{
					search = false;
					tempIncludes = tempIncludes.Remove( 0, 1 );
				}
				// Every element is cast to the concrete PubVariable here, unlike Filter, so each
				// element must be one.
				foreach( PubVariable pub in this )
				{
					System.Reflection.PropertyInfo property = typeof( IPubVariable ).GetProperty( tempIncludes );
					bool testProp = Convert.ToBoolean( property.GetValue( pub, null ) );
					if( testProp == search )
					{
						// Skips duplicates when several conditions match the same variable.
						if( !returnCollection.Contains( pub ) )
						{
							returnCollection.Add( pub );
						}
					}
				}
			}
			return returnCollection;
		}
		
		#region ICloneable Members

		/// <summary>
		/// A shallow copy: the new collection holds the same variable instances.
		/// </summary>
		public object Clone()
		{
			PubVariableCollection collection = new PubVariableCollection();
			foreach( IPubVariable pubVariable in this )
				collection.Add(pubVariable);
			return collection;
		}

		#endregion
	}
}
