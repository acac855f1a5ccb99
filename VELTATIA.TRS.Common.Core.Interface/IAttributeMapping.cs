using System;
using System.Collections;
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.WCF.DB.Repository.Interface;
using VELTATIA.TRS.WCF.DMS.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Maps DMS attributes to document types. The parameterless overload uses the currently
	/// selected DMS driver and returns null when none is selected.
	/// </summary>
	public interface IAttributeMapping : INamedObject, Common.Data.Interface.IWCFObject<global::VELTATIA.TRS.Common.Data.Domain.VelvovoAttrmapping>
	{
		/// <summary>
		/// Gets a list of attribute mappings that apply to the currently
		/// selected DMS driver. Returns null if no DMS is selected or if no valid
		/// list is available (in which case null is also logged).
		/// </summary>
		/// <returns>Collection of DocumentType instances.</returns>
		CollectionBase GetAttributeMappingList(TrsProducts? product = null);
		/// <summary>
		/// Gets a list of attribute mappings that apply to the specified volume.
		/// Returns null if no list is available for the volume.
		/// </summary>
		/// <param name="volume">The name of the volume for which attribute mappings are required.</param>
		/// <returns>Collection of DocumentType instances.</returns>
		CollectionBase GetAttributeMappingList(string volume);

		/// <summary>
		/// Reads the mapped values from the given DMS attributes.
		/// </summary>
		System.Collections.Generic.IEnumerable<object> GetValue(System.Collections.Generic.IEnumerable<DmsAttributeInfo> attributes);
		DocumentType DocumentType { get; }
		bool Contains(string formattedAttributeName);
		/// <summary>
		/// Factory used to create new mapping instances, and settable so callers can replace it.
		/// </summary>
		Func<IAttributeMapping> CreateAttributeMapping { get; set; }
		CollectionBase ValueMappingList { get; set; }
	}
}
