/*
 * Data holder for one bookmark to a table row: the owning node and node ID, source and destination
 * pages, action type, location, virtual flag, page counter, the row text stored as Title, and a
 * left padding. The full constructor only copies its arguments; the empty one leaves every field
 * at its default for callers to set.
 */
using VELTATIA.TRS.Common.Core.Interface;
using VELTATIA.TRS.Common.Data.Interface.Enums;
using VELTATIA.TRS.Pub.Region.Core.Base.Interface;

namespace VELTATIA.TRS.Pub.Region.Core.Base.Logic.Objects
{
    public class TableBookmark : ITableBookmark
    {
        public TableBookmark()
        {

        }

        public TableBookmark(IPubNode pubNode, long nodeId, int pageNumber, int destPage, ActionType type, string location, bool isVirtual, IPageCounter pageCounter, string rowText, int leftPadding)
        {
            TableNode = pubNode;
            DestPage = destPage;
            Type = type;
            Location = location;
            NodeId = nodeId;
            PageNumber = pageNumber;
            IsVirtual = isVirtual;
            PageCounter = pageCounter;
            Title = rowText;
            LeftPadding = leftPadding;
        }

        public IPubNode TableNode { get; set; }
        public string Title { get; set; }
        public int LeftPadding { get; set; }
        public int DestPage { get; set; }
        public ActionType Type { get; set; }
        public string Location { get; set; }
        public long NodeId { get; set; }
        public int PageNumber { get; set; }
        public bool IsVirtual { get; set; }
        public IPageCounter PageCounter { get; set; }
    }
}
