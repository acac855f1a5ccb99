/*
 * Groups lists of metadata records by kind: substances, products, 3.2.A products, indications,
 * novels and excipients. Each record bundles several MetaDataObject values, such as product,
 * dosage form and manufacturer, together with the folder name they map to. MetaDataObject can be
 * built from explicit strings or from an IMetaData, converting numeric IDs to text. Every list is
 * nullable, so a kind that is absent can be left null.
 */
using System.Collections.Generic;

namespace VELTATIA.TRS.API.eCTD.Plugin.Models;

public class MetaDataCollection
{
    public List<SubstanceMD>? Substances { get; set; }

    public List<ProductMD>? Products { get; set; }

    public List<Product32AMD>? Product32A { get; set; }

    public List<IndicationMD>? Indications { get; set; }

    public List<NovelMD>? Novels { get; set; }

    public List<ExcipientMD>? Excipients { get; set; }
}

public class SubstanceMD
{
    public MetaDataObject Substance { get; set; }

    public MetaDataObject Manufacturer { get; set; }

    public MetaDataObject FolderName { get; set; }
}

/// <summary>
/// Adds Substance and a plain string NodeGroupId to the fields ProductMD has, but has no
/// ProductIndex.
/// </summary>
public class Product32AMD
{
    public MetaDataObject Product { get; set; }

    public MetaDataObject Substance { get; set; }

    public MetaDataObject DosageForm { get; set; }

    public MetaDataObject DosageStrength { get; set; }

    public MetaDataObject Manufacturer { get; set; }

    public MetaDataObject FolderName { get; set; }

    public string NodeGroupId { get; set; }
}

public class IndicationMD
{
    public MetaDataObject Indication { get; set; }

    public MetaDataObject FolderName { get; set; }
}

public class NovelMD
{
    public MetaDataObject Novel { get; set; }

    public MetaDataObject FolderName { get; set; }
}

public class ExcipientMD
{
    public MetaDataObject Excipient { get; set; }

    public MetaDataObject FolderName { get; set; }
}

/// <summary>
/// Adds a node group ID and a template name to the shared metadata base, with all IDs held as
/// strings.
/// </summary>
public class MetaDataObject : Common.Data.Logic.MetaDataObjectBase
{
    public string NodeGroupID { get; set; }

    public string TemplateName { get; set; }


    /// <summary>
    /// Stores the given strings as they are, with no conversion or null check.
    /// </summary>
    public MetaDataObject(string id, string name, string value, string nodegroupId)
	{
		Name = name;
		ID = id;
		Value = value;
		NodeGroupID = nodegroupId;
    }

	/// <summary>
	/// Accepts null. A null md gives an empty ID and NodeGroupID and a null Name and Value.
	/// </summary>
	public MetaDataObject(Common.Core.Interface.IMetaData? md)
	{
		// When md is null the whole chain, including ToString, is skipped, and ?? supplies empty
		// text instead of null.
		ID = md?.ID.ToString() ?? string.Empty;
		Name = md?.Name;
		Value = md?.Value;
		// Metadata without a node group also gets an empty NodeGroupID rather than null.
		NodeGroupID = md?.NodeGroup?.ID.ToString() ?? string.Empty;
	}

	/// <summary>
	/// Leaves every member at its default, so all strings are null.
	/// </summary>
	public MetaDataObject() { }
}
