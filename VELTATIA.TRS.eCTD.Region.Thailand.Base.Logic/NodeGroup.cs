/*
 * Replaces ${name} placeholders in a text with this node group's metadata values, and supplies
 * this region's metadata names to the shared node-group logic.
 */
namespace VELTATIA.TRS.eCTD.Region.Thailand.Base.Logic
{
	using System;
	using System.Text.RegularExpressions;
	using VELTATIA.TRS.Common.Core.Interface;

	public class NodeGroup : VELTATIA.TRS.eCTD.Region.Core.Base.Logic.NodeGroup
	{
		
		#region Public Methods

		public override string ReplaceMetadataDetail
			(string s, 
			 bool escape,
			 bool trim)
		{
			// Returns the input unchanged when there are no properties or no "${" marker at all.
			if (this.Properties == null ||
			    s.IndexOf(@"${", StringComparison.Ordinal) < 0)
			{
				return s;
			}

			string result = s;

			// Each name is matched case-insensitively as ${Name}. A null value becomes empty. When
			// escape is set, trim chooses between the trimmed and untrimmed escaped value.
			foreach (IMetaData udprop in this.RecursiveProperties)
			{
				var matchPattern = @"\$\{" + udprop.Name + @"\}";

				if (!Regex.IsMatch(result, matchPattern, RegexOptions.IgnoreCase))
					continue;

				var propValue = udprop.Value;

				if (escape)
				{
					propValue = trim
						? udprop.EscapedValue
						: udprop.UntrimmedEscapedValue;
				}

				propValue = propValue ?? string.Empty;

				result = Regex.Replace(result, matchPattern, propValue, RegexOptions.IgnoreCase);
			}

			// Any attribute whose whole value is still an unresolved placeholder, such as
			// title="${Unknown}", is removed together with its leading space. Every remaining
			// ${...} becomes [NULL].
			result = Regex.Replace(result, @"\s[\w-:]+\s*=\s*\""\$\{[^\""]+\}\""", "");
			return Regex.Replace(result, @"\$\{[^\""}]+\}", @"[NULL]");

		}

		/// <summary>
		/// Gives the base node group this region's metadata names.
		/// </summary>
		protected override IMetadataVariable MetadataConstVariable { get;} = new MetadataVariable();
		#endregion
	}
}
