/*
 * Wraps an rFonts element and exposes its ascii, cs and h-ansi attributes as string properties.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:rFonts.
	/// </summary>
	public class WordMLRangeFontsNode : WordMLNode
    { 
        private const string ascii = "ascii";
        private const string cs = "cs";
        private const string h_ansi = "h-ansi";

        /// <summary>
        /// Constructor.
        /// </summary>
        public WordMLRangeFontsNode()
        {
        }

		#region Public properties
        public new static string Tag { get { return "rFonts"; } }

        /// <summary>
        /// Each getter and setter goes through the owner's find-or-create, so reading a missing
        /// attribute adds it with an empty value in the 2003 namespace.
        /// </summary>
        public string Ascii { get { return _owner.GetAttributeWithName(ascii, _node).Value; } set { _owner.GetAttributeWithName(ascii, _node).Value = value; } }

        public string CS { get { return _owner.GetAttributeWithName(cs, _node).Value; } set { _owner.GetAttributeWithName(cs, _node).Value = value; } }

        public string H_Ansi { get { return _owner.GetAttributeWithName(h_ansi, _node).Value; } set { _owner.GetAttributeWithName(h_ansi, _node).Value = value; } }

		#endregion
	}
}
