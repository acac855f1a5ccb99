namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
/// <summary>
/// Marks hidden text; only the tag name is defined.
/// </summary>
public class WordMLVanishPropNode : WordMLNode
{
//Summary:
// Initializes a new instance of the WordMLVanishPropNode class.
public WordMLVanishPropNode() : base() { }

// Summary:
// XML Tag Name
public static new string Tag => "vanish";
}
}
