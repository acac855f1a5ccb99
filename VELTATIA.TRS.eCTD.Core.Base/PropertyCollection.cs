using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using VELTATIA.TRS.Common.Core.Logic;
using VELTATIA.TRS.Common.Core.Interface;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	///		Simple implementation of IPropertyCollection for metadata,
	///		inheritables etc
	/// </summary>
	public class PropertyCollection : IPropertyCollection
	{
		#region Properties

		/// <summary>
		/// Creates the property.
		/// </summary>
		/// <value>Gets the create property.</value>
		[Dependency]
		public Func<IMetaData, IProperty> CreateProperty { get; set; } = null;

		#endregion

		#region fields

		/// <summary>
		/// The properties
		/// </summary>
		protected IList<IProperty> _properties = null;
		/// <summary>
		/// The metadatas
		/// </summary>
		protected MetaDataCollection _metadataCollection = null;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyCollection"/> class.
		/// </summary>
		/// <param name="properties">The properties.</param>
		public PropertyCollection( MetaDataCollection properties )
		{
			if ( properties == null )
				throw new ArgumentNullException( "properties" );
			// _properties stays null until Initialize runs, because CreateProperty is only
			// injected after construction. Enumerating or adding before that fails.
			_metadataCollection = properties;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyCollection"/> class.
		/// </summary>
		/// <param name="properties">The properties.</param>
		public PropertyCollection( IEnumerable<IProperty> properties )
		{
			if ( properties == null )
				throw new ArgumentNullException( "properties" );
			_properties = Filter( properties );
		}

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        [InjectionMethod]
		public void Initialize()
		{
			if ( _metadataCollection != null )
			{
				_properties = Filter( _metadataCollection.Cast<IMetaData>().Select( md => CreateProperty( md ) ) );
			}
		}

		/// <summary>
		/// Filters the specified metadatas.
		/// </summary>
		/// <param name="metadatas">The metadatas.</param>
		/// <returns></returns>
		protected virtual IList<IProperty> Filter( IEnumerable<IProperty> metadatas )
		{
			// First property per key wins and later duplicates are dropped. Keys compare
			// case-sensitively, and a null key throws.
			Dictionary<string, IProperty> tmpList = new Dictionary<string, IProperty>();
			foreach ( IProperty property in metadatas )
			{
				if ( !tmpList.ContainsKey( property.Key ) )
				{
					tmpList[ property.Key ] = property;
				}
			}
			return tmpList.Values.ToList();
		}
		#endregion

		#region IPropertyCollection

		/// <summary>
		/// Gets the enumerator.
		/// </summary>
		/// <returns></returns>
		public virtual IEnumerator GetEnumerator()
		{
			return _properties.GetEnumerator();
		}

		/// <summary>
		///		Selects a property according to its aliases.
		/// </summary>
		/// <param name="properties"></param>
		/// <param name="finding"></param>
		/// <returns></returns>
		private IProperty SelectProperty( IEnumerable properties, IProperty finding )
		{
			foreach ( IProperty value in properties )
			{
				// Matches on any shared alias. The first match in enumeration order is returned.
				if ( StringHelper.EqualsAny( value.Aliases, finding.Aliases, true, true, true ) ) return value;
			}
			return null;
		}

		/// <summary>
		///		Gets a value that indicates, whether the instance matches this.
		/// </summary>
		/// <param name="properties"></param>
		/// <returns></returns>
		public virtual bool IsCompatible( IPropertyCollection properties )
		{
			// Checked in both directions, so each side's mandatory properties must exist on the
			// other. E.g. A has mandatory X and B lacks X gives false, while missing optional
			// properties are ignored.
			return IsCompatible(_properties, properties) && IsCompatible( properties, _properties );
		}

		/// <summary>
		/// Determines whether [is compatible] [the specified properties1].
		/// </summary>
		/// <param name="properties1">The properties1.</param>
		/// <param name="properties2">The properties2.</param>
		/// <returns>
		///   <c>true</c> if [is compatible] [the specified properties1]; otherwise, <c>false</c>.
		/// </returns>
		private bool IsCompatible( IEnumerable properties1, IEnumerable properties2)
		{
			foreach ( IProperty property in properties1 )
			{
				IProperty comparer = SelectProperty( properties2, property );
				if ( comparer == null )
				{
					if ( property.IsMandatory ) return false;
				}
				else
					if ( !comparer.IsCompatible( property ) ) return false;
			}
			return true;
		}

		/// <summary>
		///		Adds a new item to collection.
		/// </summary>
		/// <param name="property"></param>
		public virtual void Add( IProperty property )
		{
			// Unlike the constructors, no de-duplication by key happens here.
			_properties.Add( property );
		}
		#endregion
	}
}
