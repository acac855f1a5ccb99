using System.Text.RegularExpressions;
using System.Xml;
using VELTATIA.TRS.Common.Data.Interface.Enums;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Interface for def. the MatchRules for TableContent.
	/// </summary>
	public interface ITableMatchRule
	{
		/// <summary>
		/// Type of the rule that represent.
		/// AutoTable and NodeTypeRule only supports Global Inclusion rule.
		/// All other may support Single, Global and Match_All.
		/// </summary>
		TableMatchRuleType RuleType { get; }
		/// <summary>
		/// Action  Exclude/Include/ForceInclude
		/// </summary>
		TableMatchAction MatchAction { get; }
		/// <summary>
		/// String that is match the node or leaf.
		/// </summary>
		string MatchString { get; }
		/// <summary>
		/// True if match is not case sensetive.
		/// </summary>
		bool IgnoreCase { get; }
		/// <summary>
		/// If false the Regular Expression (RE) will be used.
		/// </summary>
		bool IsSimpleRule { get; }
		/// <summary>
		/// Regular Expression used if (IsSimpleRule = false).
		/// </summary>
		Regex Regex { get; }
		/// <summary>
		/// To be able to load this object from an Xml string.
		/// </summary>
		/// <param name="node">The <see cref="XmlNode"/>to load from.</param>
		void LoadLongXML(XmlNode node);
		/// <summary>
		/// Return an xml string to be saved to DB.
		/// </summary>
		/// <returns></returns>
		string GetXmlString();
		/// <summary>
		/// Returns true if this rule is an InclusionRule else false.
		/// </summary>
		/// <returns></returns>
		bool IsInclusionRule();
	}
}
