using System.Collections;
using VELTATIA.TRS.Common.Security.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Domain;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Maps a template node id under one DTD type and version to an element name.
	/// </summary>
	public interface ITemplateMapping : IDbObject, IWCFObject<EctdTemplatemapping>
	{
		string DtdType { get; set; }
		string DtdVersion { get; set; }
		string TemplateNodeId { get; set; }
		string ElementName { get; set; }
		Modules Module { get; set; }
		/// <summary>
		/// Returns the mapped element name for this DTD type, version and node id.
		/// </summary>
		string GetMappedElement(string dtdType, string dtdVersion, string templateNodeId);
		bool Save();
		ITemplateMapping[] FromElementName(string elementName);
		ITemplateMapping[] GetTemplateMappings();
		/// <summary>
		/// Gives every mapping for one DTD type and version as a hash table.
		/// </summary>
		Hashtable GetTemplateMappings(string dtdType, string dtdVersion);
		/// <summary>
		/// The mapping of a template node id; without DTD type and version, the node id's mapping under any DTD.
		/// </summary>
		ITemplateMapping FromTemplateNodeID(string templateNodeId, string DtdType = null, string DtdVersion = null);
	}
}
