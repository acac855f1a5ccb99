/*
 * Wraps a pStyle element and exposes its val attribute as Value, which the owner document creates
 * empty when it is absent.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:pStyle
	/// </summary>
	public class WordMLParagraphStyle : WordMLNode
    {
        private const string Val = "val";
		#region Constructors

        public WordMLParagraphStyle() { }

		#endregion

		#region Properties

		public new static string Tag { get { return "pStyle"; } }


        public string Value { get { return _owner.GetAttributeWithName(Val, _node).Value; } set { _owner.GetAttributeWithName(Val, _node).Value = value; } }

		#endregion
	}
}
