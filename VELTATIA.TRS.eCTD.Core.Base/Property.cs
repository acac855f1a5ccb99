using System;
using System.Collections.Generic;
using System.Linq;

using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.eCTD.Core.Interface;
using VELTATIA.TRS.Common.Utility.Helper;
using Unity;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	///		Simple implementation of IProperty for metadata,
	///		inheritables etc
	/// </summary>
	public class Property : IProperty
	{
		#region Properties

		/// <summary>
		/// Creates the property.
		/// </summary>
		/// <value>Gets the create metadata.</value>
		[Dependency]
		public Func<IMetaData> CreateMetaData { get; set; } = null;

		#endregion

		#region fields

		/// <summary>
		/// The property
		/// </summary>
		private readonly IMetaData _property = default( IMetaData );
		/// <summary>
		/// The is mandatory
		/// </summary>
		private bool _isMandatory = default( bool );
		/// <summary>
		/// The key
		/// </summary>
		private string _key = null;
		/// <summary>
		/// The value
		/// </summary>
		private string _value = null;
		/// <summary>
		/// The aliases
		/// </summary>
		protected string[] _aliases = null;
		#endregion

		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Property"/> class.
		/// </summary>
		/// <param name="property">The property.</param>
		public Property( IMetaData property )
		{
			_property = property;
			// For metadata-backed properties, mandatory means the metadata is an attribute.
			// Initialize recomputes this after injection.
			_isMandatory = property.IsAttribute();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Property"/> class.
		/// </summary>
		/// <param name="key">The key.</param>
		/// <param name="value">The value.</param>
		public Property( string key, string value )
		{
			_key = key;
			_value = value;
			// Aliases are fixed to the key alone. The metadata attribute name is never added for
			// this constructor.
			_aliases = new string[] { key };
		}

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        [InjectionMethod]
		public void Initialize()
		{
			// Runs after construction via Unity and overwrites the value from either constructor.
			// The result is looked up by Key on a fresh metadata instance.
			_isMandatory = CreateMetaData().IsAttribute( Key );
		}

		#endregion

		#region IProperty

		/// <summary>
		///		Gets the key.
		/// </summary>
		/// <value>The key.</value>
		public virtual string Key
		{
			get
			{
				// Cached on first read. A null name from the metadata is fetched again on every
				// call.
				if ( _key == null && _property != null ) _key = _property.Name;
				return _key;
			}
		}

		/// <summary>
		///		Gets the value.
		/// </summary>
		/// <value>The value.</value>
		public virtual string Value
		{
			get
			{
				if ( _value == null && _property != null ) _value = _property.Value;
				return _value;
			}
		}

		/// <summary>
		/// Gets the aliases.
		/// </summary>
		/// <value>The aliases.</value>
		public virtual string[] Aliases
		{
			get
			{
				// Built once: the key first, then the attribute name when the metadata is an
				// attribute. A blank key gives an empty array.
				if ( _aliases == null )
				{
					List<string> result = new List<string>();
					string key = Key;
					if ( !StringHelper.IsNullOrEmpty( key, true ) )
					{
						result.Add( key );
						if ( _property != null && _property.IsAttribute() )
						{
							string attKey = _property.AttributeName;
							if ( !StringHelper.IsNullOrEmpty( attKey, true ) ) result.Add( attKey );
						}
					}
					_aliases = result.ToArray();
				}
				return _aliases;
			}
		}

		/// <summary>
		///		Gets a value that indicates, whether the instance matches this.
		/// </summary>
		/// <param name="property"></param>
		/// <returns></returns>
		public virtual bool IsCompatible( IProperty property )
		{
			// Without metadata, the stored value is compared through StringHelper. With metadata,
			// the comparison is delegated to ValueEquals.
			if ( _property == null )
				return StringHelper.Equals( _value, property.Value, false, true, true );
			return _property.ValueEquals( property.Value, true );
		}

		/// <summary>
		/// Gets a value indicating whether this instance is mandatory.
		/// </summary>
		/// <value><c>true</c> if this instance is mandatory; otherwise, <c>false</c>.</value>
		public virtual bool IsMandatory
		{
			get
			{
				return _isMandatory;
			}
		}
		#endregion
	}
}
