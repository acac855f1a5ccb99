/*
 * Wraps an sz-cs element and exposes its val attribute as Value. Reading a missing val creates it
 * empty through the owner document.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:sz-cs.
	/// </summary>
	public class WordMLFontSizeCSNode : WordMLNode
	{
        private const string Val = "val";

		public new static string Tag { get { return "sz-cs"; } }

        public string Value { get { return _owner.GetAttributeWithName(Val, _node).Value; } set { _owner.GetAttributeWithName(Val, _node).Value = value; } }

		#region Constructors

        public WordMLFontSizeCSNode() { }

		#endregion
	}
}
