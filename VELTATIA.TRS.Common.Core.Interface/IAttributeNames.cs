using System;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Metadata attribute names the DMS uses for submission fields.
	/// </summary>
	public interface IAttributeNames
	{
		/// <summary>
		/// active substance
		/// </summary>
		string Substance { get; }
		string Manufacturer { get; }
		string ProductName { get; }
		string DosageForm { get; }
		string Excipient { get; }
		string NovelExcipient { get; }
		string Indication { get; }
		string Type { get; }
		string PromotionalMaterialType { get; }
		/// <summary>
		/// application number
		/// </summary>	
		string ApplicationNumber { get; }
		/// <summary>
		/// form type
		/// </summary>
		string FormType { get; }
	}
}
