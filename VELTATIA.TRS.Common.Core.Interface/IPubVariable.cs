using System.Collections;
using System.Text.RegularExpressions;

namespace VELTATIA.TRS.Common.Core.Interface
{
    /// <summary>
    /// Interface representing a Regex variable found in format string within the publisher.
    /// Variables will contain one or more Definitions in order to evaluate and exctract the
    /// correct value.  See PubVariable and PubVariableDefinition objects.
    /// </summary>
    public interface IPubVariable
    {
        /// <summary>
        /// Definitions checked in order to get the value.
        /// </summary>
        CollectionBase Definitions { get; }
        
        /// <summary>
        /// the Variable name.
        /// </summary>
        string Identifier { get; }
        
        /// <summary>
        /// The Is... flags each come from the definitions and sort variables into groups.
        /// </summary>
        bool IsAutoNumberingVariable { get; }
        
        /// <summary>
        /// Returns true if the current variable has definitions that qualified as cross reference variable.
        /// </summary>
        bool IsCrossReferenceVariable { get; }

        /// <summary>
        /// Gets whether the variable is a dms variale from the definition.
        /// </summary>
        bool IsDmsVariable { get; }

        bool IsDocumentBookmarkVariable { get; }
        
        /// <summary>
        /// Experimental variables are used only when AllowExperimentalVariables lets them.
        /// </summary>
        bool IsExperimental { get; }
        
        bool IsHybridVariable { get; }  

        bool IsNumberFormatVariable { get; }
        
        bool IsOutputPathVariable { get; }

        bool IsPageVariable { get; }

        /// <summary>
        /// return true if the any variable is a name of part in any of the table of content variable.
        /// </summary>
        bool IsTableVariable { get; }

        /// <summary>
        /// returns true if any of the definition is a tab variable.
        /// </summary>
        bool IsTabVariable { get; }
        
        /// <summary>
        /// Gets the boolean value indicating whether a variable is a volume naming variable.
        /// </summary>
        bool IsVolumeNamingVariable { get ; }
        
        /// <summary>
        /// Long title of the variable.
        /// </summary>
        string LongTitle { get; }
        
        /// <summary>
        /// Works out the value from a regex match; namedParams gives context values.
        /// </summary>
        string Eval(Match match, Hashtable namedParams);
        
    }
}
