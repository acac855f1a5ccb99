/*
 * Wraps a font element whose Value reads and writes the val attribute through the owner, which
 * creates an empty val when it is missing.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
	/// <summary>
	/// w:font.
	/// </summary>
	public class WordMLFontNode : WordMLNode
	{
        private const string Val = "val";
		#region Constructors

		public WordMLFontNode() { }

		#endregion

		#region Properties

		public new static string Tag { get { return "font"; } }

		public string Value 
        { 
            get { return  _owner.GetAttributeWithName(Val, _node).Value;} 
            set { _owner.GetAttributeWithName(Val, _node).Value = value; } 
        }

		#endregion
	}
}
