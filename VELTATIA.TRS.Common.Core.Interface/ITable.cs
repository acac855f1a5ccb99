/*
 * Contract for a table tied to a publication, a master page and a table template. Its flags steer
 * which nodes the table lists and how they appear. Match rules are held both as a collection and
 * as a read-only string.
 */
using System.Collections;
using VELTATIA.TRS.Common.Data.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Common.Data.Domain;
using VELTATIA.TRS.Common.Security.Interface;

namespace VELTATIA.TRS.Common.Core.Interface
{
	public interface ITable: INamedObject, IIdObject, IWCFObject<IpubToc>
	{
		#region Properties

		bool IsEnabled { get; }
		string FormatString { get; set; }
		IMasterPage MasterPage { get; set; }
		IPublication Publication { get; set; }
		ITableTemplate TableTemplate { get; set; }
		TableType TableType { get; set; }
		bool UseNodeNumber { get; set; }
		bool AddParentNode { get; set; }
		bool IncludeTableNodes { get; set; }
		bool DoNotLinkExtraColumns { get; set; }
		bool IgnoreEmptyOutlineNodes { get; set; }
		bool UseShortNodeTitle { get; set; }
		TableContentType TableContentType { get; set; }
 
		/// <summary>
		/// Table MatchRule string. e.g. Include (*1.1.*) (*1.1.1*)  Exclude (*1.4.*)  Function("interlala") ForceInclude(*1.3.*)
		/// </summary>
		string MatchRulesString { get;}

		/// <summary>
		/// This class implement the <see cref="CollectionBase"/>
		/// </summary>
		CollectionBase MatchRules { get; set; }
		/// <summary>
		/// A read-only property, not a method, despite the Get prefix; it gives TableContentType as
		/// text.
		/// </summary>
		string GetTableContentTypeString { get; }

		#endregion

		ITable Clone();
		/// <summary>
		/// Takes the user as a parameter, so the list it returns can depend on who asks.
		/// </summary>
		CollectionBase GetTableList(IUser user);
	}
}
