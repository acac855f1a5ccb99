/*
 * Wraps an sz element and exposes its val attribute as Value. A missing val is created empty on
 * the first read or write.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:sz.
	/// </summary>
	public class WordMLFontSizeNode : WordMLNode
	{
        private const string Val = "val";

		public new static string Tag { get { return "sz"; } }

        public string Value { get { return _owner.GetAttributeWithName(Val, _node).Value; } set { _owner.GetAttributeWithName(Val, _node).Value = value; } }

		#region Constructors

        public WordMLFontSizeNode() { }

		#endregion
	}
}
