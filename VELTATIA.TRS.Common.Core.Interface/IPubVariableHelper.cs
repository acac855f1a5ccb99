using System.Collections;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Common.Core.Interface
{
	/// <summary>
	/// Helper for the publisher variables found in format strings.
	/// </summary>
	public interface IPubVariableHelper 
	{
        #region Properties

        /// <summary>
        /// Every variable that is known.
        /// </summary>
        CollectionBase AllVariables { get; }

        #endregion

        #region Method Interface

        /// <summary>
        /// Whether experimental variables may be used.
        /// </summary>
        bool AllowExperimentalVariables();

        /// <summary>
        /// Variables found in a format string.
        /// </summary>
        CollectionBase GetAllVarsFromFormatString(string formatString);
		
        /// <summary>
        /// Variable name taken from a regex match.
        /// </summary>
        string GetIdentifierFromMatch(Match match);
		
        /// <summary>
        /// Sets the variable pattern from a configuration value.
        /// </summary>
        void SetPubVariablePatternConfig(string configValue);

        #endregion

    }//end interface IPubVariableHelper
} //end namespace VELTATIA.TRS.Common.Core.Interface
