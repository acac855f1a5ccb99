namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
/// <summary>
/// Wraps a text run element; Text maps to the node's inner text.
/// </summary>
public class WordMLTextNode : WordMLNode
{
//Summary:
// Initializes a new instance of the WordMLTextNode class.
public WordMLTextNode() : base() { }

// Summary:
// XML Tag Name
public static new string Tag => "t";

public string Text
{
get { return _node.InnerText; }
set { _node.InnerText = value; }
}
}
}
