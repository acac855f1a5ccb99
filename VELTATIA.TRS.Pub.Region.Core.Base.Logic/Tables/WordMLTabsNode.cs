/*
 * Wraps a tabs element and exposes its tab child as a WordMLTabNode, looked up through the owning
 * document and cached once found.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
public class WordMLTabsNode : WordMLNode
{
public WordMLTabsNode() : base() { }

public static new string Tag => "tabs";

private WordMLTabNode _tab = null;
public WordMLTabNode Tab
{
get
{
if (_tab == null)
{
_tab = (WordMLTabNode)this._owner.GetChildElementWithType(typeof(WordMLTabNode), _node);
}
return _tab;
}
}

}
}
