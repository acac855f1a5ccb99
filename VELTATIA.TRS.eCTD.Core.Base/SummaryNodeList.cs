using System.Collections.ObjectModel;

namespace VELTATIA.TRS.eCTD.Core.Base
{
	/// <summary>
	/// The children of a summary node. A node put into the list gets the owner as its parent.
	/// </summary>
	public class SummaryNodeList : Collection<Interface.ISummaryNode>, Interface.ISummaryNodeList
	{
		private readonly Interface.ISummaryNode _owner;

		public SummaryNodeList(Interface.ISummaryNode owner)
		{
			_owner = owner;
		}

		protected override void InsertItem(int index, Interface.ISummaryNode item)
		{
			if (item != null) item.Parent = _owner;
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, Interface.ISummaryNode item)
		{
			if (item != null) item.Parent = _owner;
			base.SetItem(index, item);
		}
	}
}
