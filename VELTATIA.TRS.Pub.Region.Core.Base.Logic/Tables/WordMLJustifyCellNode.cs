/*
 * Wraps a jc element and exposes its val attribute as Value. The owner creates val empty when it
 * is absent, even on a read.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:jc.
	/// </summary>
	public class WordMLJustifyCellNode : WordMLNode
	{
        private const string Val = "val";

		public new static string Tag { get { return "jc"; } }

        public string Value { get { return _owner.GetAttributeWithName(Val, _node).Value; } set { _owner.GetAttributeWithName(Val, _node).Value = value; } }

		#region Constructors

        public WordMLJustifyCellNode() { }

		#endregion
	}
}
