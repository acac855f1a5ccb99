/*
 * Wraps a tab element and exposes its leader, pos and val attributes as strings. Reads and writes
 * go through the owning document's attribute lookup on the wrapped node.
 */
namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
public class WordMLTabNode : WordMLNode
{
public WordMLTabNode() : base() { }

public static new string Tag => "tab";

private const string leader = "leader";
private const string pos = "pos";
private const string val = "val";

public string Leader
{
// Leader reads and writes the leader attribute on the wrapped node.
get { return _owner.GetAttributeWithName(leader, _node).Value; }
set { _owner.GetAttributeWithName(leader, _node).Value = value; }
}

public string Position
{
// Position reads and writes the pos attribute.
get { return _owner.GetAttributeWithName(pos, _node).Value; }
set { _owner.GetAttributeWithName(pos, _node).Value = value; }
}

public string Value
{
// Value reads and writes the val attribute.
get { return _owner.GetAttributeWithName(val, _node).Value; }
set { _owner.GetAttributeWithName(val, _node).Value = value; }
}
}
}
