/*
 * Wraps a row's trPr properties element. CantSplit tests for, adds or removes a cantSplit child
 * element, and Padding lazily looks up the cell-margin child wrapper through the owning document.
 * The protected cantSplit wrapper comes from the injected factory only when it is read.
 */
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;
using System;
using System.Xml;
using Unity;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Tables
{
public class WordMLTableRowPropNode : WordMLNode
{
private WordMLCantSplitPropNode _wordMlCantSplitPropNode = null;
private WordMLTableCellMarginNode _padding = null;

[Dependency]
public Func<WordMLCantSplitPropNode> GetWordMLCantSplitPropNode { get; set; }

protected WordMLCantSplitPropNode WordMLCantSplitPropNode
{
get
{
if (_wordMlCantSplitPropNode == null && GetWordMLCantSplitPropNode != null)
{
_wordMlCantSplitPropNode = GetWordMLCantSplitPropNode();
}
return _wordMlCantSplitPropNode;
}
}
public WordMLTableRowPropNode() : base() { }

public override void Initialize(System.Xml.XmlNode node, WordMLDocument owner)
{
base.Initialize(node, owner);
}
public static new string Tag => "trPr";

/// <summary>
/// True when a cantSplit child element exists anywhere under the properties node.
/// </summary>
public bool CantSplit
{
get
{
XmlNode wCantSplit_XPath = _node.SelectSingleNode(string.Format(".//{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLCantSplitPropNode.Tag)), _owner.NamespaceManager);
return wCantSplit_XPath != null;
}

set
{
XmlNode w = _node.SelectSingleNode(string.Format(".//{0}", string.Format("{0}:{1}", WordXmlProcessor.WnsPref, WordMLCantSplitPropNode.Tag)), _owner.NamespaceManager);

// Setting false removes the cantSplit element; setting true appends one, matching the getter's
// reading.
if (!value)
{
if (w != null)
{
_node.RemoveChild(w);
}
}
else
{
if (w == null)
{
// The new element uses prefix w and the properties node's own namespace URI, so it matches
// whichever WordML namespace the row uses.
_node.AppendChild(_node.OwnerDocument.CreateElement(WordXmlProcessor.WnsPref, WordMLCantSplitPropNode.Tag , _node.NamespaceURI));
}
}
}

}
/// <summary>
/// Cached after the first non-null lookup; a missing margin element returns null and is looked up
/// again on the next read.
/// </summary>
public WordMLTableCellMarginNode Padding
{
get
{
if (_padding == null)
{
_padding = (WordMLTableCellMarginNode)_owner.GetChildElementWithType(typeof(WordMLTableCellMarginNode), _node);
}
return _padding;
}
}
}
}
