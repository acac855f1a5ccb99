/*
 * Tree node with display text and a metadata tag. It creates its own child list in the
 * constructor, with itself as the owner.
 */
namespace VELTATIA.TRS.eCTD.Core.Base
{
	public class SummaryNode : Interface.ISummaryNode
	{
		public SummaryNode()
		{
			this.Nodes = new SummaryNodeList(this);
		}

		public string Text
		{
			get;
			set;
		}

		public Interface.ISummaryNodeList Nodes
		{
			get;
			set;
		}

		public Interface.ISummaryNode Parent
		{
			get;
			set;
		}

		public Common.Core.Interface.IMetaData Tag
		{
			get;
			set;
		}
	}
}
