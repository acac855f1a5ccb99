/*
 * Wraps a table row element. Initialize caches the row's properties child and reads its trHeight
 * into Height and HeightRule; both WordML 2003 and Open XML 2007 attribute forms are understood.
 * On first access, Cells builds wrappers for the row's direct cell elements from the
 * GetWordMLTableCellNode factory, which Unity fills through the Dependency attribute, so it must
 * be injected before Cells is read.
 */
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface.Enums;
using System;
using System.Xml;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
public class WordMLTableRowNode : WordMLNode
{
private WordMLTableRowPropNode _properties = null;
/// <summary>
/// Height -1 with rule Auto marks a row that has no trHeight element.
/// </summary>
public int Height { get; private set; } = -1;
public WordTableRowHeightRule HeightRule { get; private set; } = WordTableRowHeightRule.Auto;

private WordMLTableCellNode[] _cells = null;

[Dependency]
public Func<WordMLTableCellNode> GetWordMLTableCellNode { get; set; }

protected WordMLTableCellNode WordMLTableCellNode
{
get
{
// Creates at most one wrapper, on first read, and only when the factory has been injected.
if (_wordMLTableCellNode == null && GetWordMLTableCellNode != null)
_wordMLTableCellNode = GetWordMLTableCellNode();
return _wordMLTableCellNode;
}
}
private WordMLTableCellNode _wordMLTableCellNode = null;

public override void Initialize(XmlNode row, WordMLDocument owner)
{
base.Initialize(row, owner);
_properties = (WordMLTableRowPropNode)_owner.GetChildElementWithType(typeof(WordMLTableRowPropNode), _node);
GetHeightValues(row);
}
private void GetHeightValues( XmlNode row )
{
// Only the row's own properties are searched, not rows of nested tables.
string w_trHeight_XPath = string.Format("./{0}:{1}/{0}:{2}", WordXmlProcessor.WnsPref, WordMLTableRowPropNode.Tag, "trHeight");
XmlNode w_trHeight_Node = row.SelectSingleNode(w_trHeight_XPath, _owner.NamespaceManager);

if (w_trHeight_Node == null)
{
Height = -1;
HeightRule = WordTableRowHeightRule.Auto;
}
else
{
// The 2003 attributes are tried first; a missing 2003 val switches the lookup of both attributes
// to the 2007 namespace.
XmlAttribute hRuleAttr = w_trHeight_Node.Attributes["h-rule", WordXmlProcessor.WordMl2003Namespace];
XmlAttribute hRuleValueAttr = w_trHeight_Node.Attributes["val", WordXmlProcessor.WordMl2003Namespace];

if (hRuleValueAttr == null)
{
hRuleAttr = w_trHeight_Node.Attributes["hRule", WordXmlProcessor.OpenXml2007Namespace];
// In the 2007 form only hRule="exact" is kept; any other hRule value is dropped, so the rule falls
// back to AtLeast.
if (hRuleAttr != null && hRuleAttr.Value != "exact")
hRuleAttr = null;
hRuleValueAttr = w_trHeight_Node.Attributes["val", WordXmlProcessor.OpenXml2007Namespace];
}

// If neither namespace carries val, hRuleValueAttr is null and this line throws; otherwise val 400
// gives Height 400.
Height = Convert.ToInt32(hRuleValueAttr.Value);
// A 2003 h-rule attribute of any value, or a 2007 hRule of exact, maps to Exact; otherwise the rule is AtLeast.
HeightRule = hRuleAttr == null ? WordTableRowHeightRule.AtLeast : WordTableRowHeightRule.Exact;
}
}

public WordMLTableRowNode() : base() { }

public static new string Tag => "tr";
/// <summary>
/// Built once and cached, so later changes to the row's cell elements are not reflected.
/// </summary>
public WordMLTableCellNode[] Cells
{
get
{
if (_cells == null)
{
_cells = GetAllCells();
}
return _cells;
}
}

private WordMLTableCellNode[] GetAllCells()
{
// Only direct child cells of this row are matched, not cells of nested tables.
string wch_XPath = string.Format("./{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLTableCellNode.Tag));
XmlNodeList wnodes = _node.SelectNodes(wch_XPath, _owner.NamespaceManager);

WordMLTableCellNode[] wrds = new WordMLTableCellNode[wnodes.Count];

for (int i = 0; i < wnodes.Count; i++)
{
// Each cell node gets a fresh wrapper from the factory, initialized on that node, so array order
// follows document order.
wrds[i] = GetWordMLTableCellNode();
wrds[i].Initialize(wnodes[i], _owner);
}
return wrds;
}

/// <summary>
/// Falls back to a lookup when Initialize found no properties child; a null result is looked up
/// again on each read.
/// </summary>
public WordMLTableRowPropNode Properties
{
get
{
if (_properties == null)
{
_properties = (WordMLTableRowPropNode)this._owner.GetChildElementWithType(typeof(WordMLTableRowPropNode), _node);
}
return _properties;
}
}
}
}
